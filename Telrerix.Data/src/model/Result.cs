/*
 * Holds one parsed result message: the sample header, its item results and message metadata
 * strings. The constructor sets Items to an empty list and Sample to a new Sample, so both are
 * non-null until a caller replaces them. RestoreFile gets one from MessageConvertor.LisProtocal,
 * passes it to saveNewResult and reads Sample.CreateTime for its success message.
 */
using Telrerix.Data.entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telrerix.Data.model
{
    public class Result
    {
        public Result()
        {
            this.Items = new List<ItemResult>();
            this.Sample = new Sample();
        }

        public Sample Sample
        {
            get;
            set;
        }

        public List<ItemResult> Items
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }
        public string IP
        {
            get;
            set;
        }
        public string MD5
        {
            get;
            set;
        }
        public string UUID
        {
            get;
            set;
        }
        public string SampleNumber
        {
            get;
            set;
        }
        public string Timestamp
        {
            get;
            set;
        }
    }
}
