/*
 * Turns a received byte buffer into a Result by handing the buffer, count and source ip to a new
 * U5160 instance, then logs it as JSON.
 */
using System;
using System.Timers;
using Telrerix.Api;
using Telrerix.Data;
using Telrerix.Data.entity;
using Telrerix.Data.model;
using NHapi.Base.Model;
using NHapi.Base.Parser;
using NHapi.Model.V24.Message;
using NHapi.Model.V24.Segment;
using NHapi.Model.V24.Datatype;
using Newtonsoft.Json;
using TALRATRO;

namespace TALROLIO
{
    public class TALROLIOHelp
    {
        public static Result ResultFactory(string code, byte[] buffer, int count, string ip)
        {
            // A new analyzer is created on every call, so nothing is shared between calls.
            U5160 analyzer = new U5160();
            var result = analyzer.createResult(buffer,count,ip);
            // The JSON line is only for console output; the same result object is returned.
            Console.WriteLine("Result："+JsonConvert.SerializeObject(result));
            return result;
        }
    }
}
