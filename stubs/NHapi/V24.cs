// Stand-in for NHapi.Model.V24 (not served here): the data types, segments and messages that the
// project's files read, with their fields at their HL7 v2.4 positions; written from those callers.
using System.Collections.Generic;
using NHapi.Base.Model;
using NHapi.Base.Model.Primitive;
using NHapi.Base.Parser;
using NHapi.Model.V24.Datatype;
using NHapi.Model.V24.Segment;

namespace NHapi.Model.V24.Datatype
{
    public class ST : AbstractPrimitive { }
    public class ID : AbstractPrimitive { }
    public class IS : AbstractPrimitive { }
    public class NM : AbstractPrimitive { }

    public class HD : AbstractComposite
    {
        public HD() : base(new IS(), new ST(), new ID()) { }
        public IS NamespaceID => (IS)Components[0];
    }

    public class CX : AbstractComposite
    {
        public CX() : base(new ST(), new ST(), new ID(), new HD(), new ID(), new HD()) { }
        public ST ID => (ST)Components[0];
    }

    public class XPN : AbstractComposite
    {
        public XPN() : base(new ST(), new ST(), new ST(), new ST(), new ST()) { }
        public ST FamilyName => (ST)Components[0];
        public ST GivenName => (ST)Components[1];
    }

    public class PT : AbstractComposite
    {
        public PT() : base(new ID(), new ID()) { }
        public ID ProcessingID => (ID)Components[0];
        public ID ProcessingMode => (ID)Components[1];
    }

    public class TS : AbstractComposite
    {
        public TS() : base(new TSComponentOne(), new ID()) { }
        public TSComponentOne TimeOfAnEvent => (TSComponentOne)Components[0];
    }

    public class CE : AbstractComposite
    {
        public CE() : base(new ST(), new ST(), new ID(), new ST(), new ST(), new ID()) { }
        public ST Identifier => (ST)Components[0];
        public ST Text => (ST)Components[1];
    }

    public class SPS : AbstractComposite
    {
        public SPS() : base(new CE(), new ST(), new ST(), new CE(), new CE(), new CE(), new CE()) { }
        public CE SpecimenSourceNameOrCode => (CE)Components[0];
    }

    public class EI : AbstractComposite
    {
        public EI() : base(new ST(), new IS(), new ST(), new ID()) { }
        public ST EntityIdentifier => (ST)Components[0];
    }
}

namespace NHapi.Model.V24.Segment
{
    public class MSH : AbstractSegment
    {
        public MSH(IGroup parent, IModelClassFactory factory) : base(parent, factory) { }
        public override string SegmentName => "MSH";
        public HD SendingApplication => GetField<HD>(3);
        public HD SendingFacility => GetField<HD>(4);
        public TS DateTimeOfMessage => GetField<TS>(7);
        public PT ProcessingID => GetField<PT>(11);
        public NM SequenceNumber => GetField<NM>(13);
        public ID CountryCode => GetField<ID>(17);
        internal string GetTypeText() { return GetText(9); }
    }

    public class PID : AbstractSegment
    {
        public PID(IGroup parent, IModelClassFactory factory) : base(parent, factory) { }
        public override string SegmentName => "PID";
        public CX PatientID => GetField<CX>(2);
        public XPN GetPatientName(int rep) { return GetField<XPN>(5, rep); }
        public IS AdministrativeSex => GetField<IS>(8);
        public CX PatientAccountNumber => GetField<CX>(18);
        public ID IdentityUnknownIndicator => GetField<ID>(31);
    }

    public class OBR : AbstractSegment
    {
        public OBR(IGroup parent, IModelClassFactory factory) : base(parent, factory) { }
        public override string SegmentName => "OBR";
        public EI PlacerOrderNumber => GetField<EI>(2);
        public EI FillerOrderNumber => GetField<EI>(3);
        public TS ObservationDateTime => GetField<TS>(7);
        public SPS SpecimenSource => GetField<SPS>(15);
    }

    public class OBX : AbstractSegment
    {
        public OBX(IGroup parent, IModelClassFactory factory) : base(parent, factory) { }
        public override string SegmentName => "OBX";
        public ID ValueType => GetField<ID>(2);
        public CE ObservationIdentifier => GetField<CE>(3);
        public ST ObservationSubId => GetField<ST>(4);
        /// <summary>
        /// In this stub, Data is always one primitive holding the raw OBX-5 text, components
        /// included. NHapi's parser instead gives OBX-5 the data type named in OBX-2.
        /// </summary>
        public Varies GetObservationValue(int rep) { return new Varies(GetText(5, rep)); }
        public CE Units => GetField<CE>(6);
        public ST ReferencesRange => GetField<ST>(7);
        public IS AbnormalFlags => GetField<IS>(8);
    }
}

namespace NHapi.Model.V24.Message
{
    /// <summary>A parsed message of a type other than ADT^A01.</summary>
    public class GenericMessage : IMessage
    {
        private readonly List<OBX> obxs = new List<OBX>();

        public GenericMessage() { PID = new PID(this, null); }

        public MSH MSH { get; internal set; }
        public PID PID { get; }
        public IEnumerable<OBX> OBXs => obxs;
        internal void AddOBX(OBX obx) { obxs.Add(obx); }
    }

    public class ADT_A01 : GenericMessage { }
}
