// Stand-in for NHapi.Base (not served here): the parser and model base types that the project's
// files call, written from those callers. Pipe-delimited HL7 v2 text only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NHapi.Base.Parser;

namespace NHapi.Base.Model
{
    public interface IType { }

    public interface IStructure { }

    public interface IGroup : IStructure { }

    public interface IMessage : IGroup { }

    public interface ISegment : IStructure
    {
        string SegmentName { get; }
    }

    /// <summary>A value with no parts; ToString() is its value.</summary>
    public class AbstractPrimitive : IType
    {
        public virtual string Value { get; set; }
        public override string ToString() { return Value; }
    }

    /// <summary>A data type made of components, each parsed from its part of the field.</summary>
    public abstract class AbstractComposite : IType
    {
        protected AbstractComposite(params IType[] components) { Components = components; }

        public IType[] Components { get; }

        internal void Parse(string text, EncodingCharacters enc, bool sub)
        {
            string[] parts = (text ?? "").Split(sub ? enc.SubcomponentSeparator : enc.ComponentSeparator);
            for (int i = 0; i < Components.Length && i < parts.Length; i++)
            {
                if (Components[i] is AbstractPrimitive p) p.Value = parts[i].Length == 0 ? null : parts[i];
                else ((AbstractComposite)Components[i]).Parse(parts[i], enc, true);
            }
        }

        public override string ToString() { return Components.Length > 0 ? Components[0].ToString() : null; }
    }

    /// <summary>A field whose type is not fixed (OBX-5); Data holds its text.</summary>
    public class Varies : IType
    {
        public Varies(string text) { Data = new AbstractPrimitive { Value = text }; }
        public IType Data { get; }
    }

    /// <summary>A segment that keeps its fields' text and builds typed fields when they are read.</summary>
    public abstract class AbstractSegment : ISegment
    {
        private List<string> fields = new List<string>();
        private EncodingCharacters enc = new EncodingCharacters('|', null);

        protected AbstractSegment(IGroup parent, IModelClassFactory factory) { }

        public abstract string SegmentName { get; }

        internal void Parse(string line, EncodingCharacters encoding)
        {
            enc = encoding;
            fields = line.Split(encoding.FieldSeparator).ToList();
            if (SegmentName == "MSH") fields.Insert(1, encoding.FieldSeparator.ToString());
        }

        protected T GetField<T>(int position, int repetition = 0) where T : IType, new()
        {
            T value = new T();
            string rep = GetText(position, repetition);
            if (value is AbstractComposite c) c.Parse(rep, enc, false);
            else if (value is AbstractPrimitive p) p.Value = rep.Length == 0 ? null : rep;
            return value;
        }

        protected string GetText(int position, int repetition = 0)
        {
            string text = position < fields.Count ? fields[position] : "";
            string[] reps = text.Split(enc.RepetitionSeparator);
            return repetition < reps.Length ? reps[repetition] : "";
        }
    }
}

namespace NHapi.Base.Model.Primitive
{
    /// <summary>The time of a TS field, yyyyMMddHHmmss (shorter forms allowed).</summary>
    public class TSComponentOne : AbstractPrimitive
    {
        private int Part(int start, int length, int missing)
        {
            string v = Value ?? "";
            return v.Length >= start + length ? int.Parse(v.Substring(start, length), CultureInfo.InvariantCulture) : missing;
        }
        public int Year => Part(0, 4, 0);
        public int Month => Part(4, 2, 1);
        public int Day => Part(6, 2, 1);
        public int Hour => Part(8, 2, 0);
        public int Minute => Part(10, 2, 0);
        public int Second => Part(12, 2, 0);
    }
}

namespace NHapi.Base.Parser
{
    using NHapi.Base.Model;

    public interface IModelClassFactory { }

    public class DefaultModelClassFactory : IModelClassFactory { }

    /// <summary>The delimiters; the string holds component, repetition, escape and subcomponent, in that order.</summary>
    public class EncodingCharacters
    {
        public EncodingCharacters(char fieldSeparator, string encodingCharacters)
        {
            string chars = encodingCharacters ?? @"^~\&";
            FieldSeparator = fieldSeparator;
            ComponentSeparator = chars[0];
            RepetitionSeparator = chars[1];
            EscapeCharacter = chars[2];
            SubcomponentSeparator = chars[3];
        }
        public char FieldSeparator { get; }
        public char ComponentSeparator { get; }
        public char RepetitionSeparator { get; }
        public char EscapeCharacter { get; }
        public char SubcomponentSeparator { get; }
    }

    public class PipeParser
    {
        /// <summary>
        /// Parses a whole message. MSH-9 "ADT^A01" gives an ADT_A01, any other type a GenericMessage.
        /// Lines that are not MSH, PID or OBX segments (other segments, junk bytes) are skipped.
        /// </summary>
        public IMessage Parse(string message)
        {
            string[] lines = message.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string mshLine = lines.FirstOrDefault(l => l.StartsWith("MSH"));
            if (mshLine == null || mshLine.Length < 8) throw new ArgumentException("The message has no MSH segment");
            var enc = new EncodingCharacters(mshLine[3], mshLine.Substring(4, 4));
            var msh = new NHapi.Model.V24.Segment.MSH(null, null);
            msh.Parse(mshLine, enc);
            string type = msh.GetTypeText();
            NHapi.Model.V24.Message.GenericMessage msg = type == "ADT" + enc.ComponentSeparator + "A01"
                ? new NHapi.Model.V24.Message.ADT_A01() : new NHapi.Model.V24.Message.GenericMessage();
            msg.MSH = msh;
            foreach (string line in lines)
            {
                string name = line.Length >= 3 ? line.Substring(0, 3) : "";
                if (name == "PID") Parse(msg.PID, line, enc);
                else if (name == "OBX")
                {
                    var obx = new NHapi.Model.V24.Segment.OBX(msg, null);
                    Parse(obx, line, enc);
                    msg.AddOBX(obx);
                }
            }
            return msg;
        }

        /// <summary>Parses one segment's text into the given segment.</summary>
        public void Parse(ISegment segment, string text, EncodingCharacters encodingChars)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            ((AbstractSegment)segment).Parse(text.Trim('\r', '\n'), encodingChars);
        }
    }
}
