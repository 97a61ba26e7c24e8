using System;
using System.Xml.Serialization;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The cartridge verification request, in the form XmlSerializer writes: a referrer, the
    /// locale and one Authentication per cartridge, every element in the request's namespace
    /// (OCVXmlRequest declares that namespace on the root again after serializing).
    /// </summary>
    [XmlRoot("AuthenticationRequest", Namespace = AuthenticationRequest.Namespace)]
    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class AuthenticationRequest
    {
        public const string Namespace = "http://www.printvendor.example/schemas/imaging/ljs/authenticationrequest/2010/04/27";

        [XmlElement("Referrer", typeof(Referrer))]
        [XmlElement("LocaleInformationSources", typeof(LocaleInformationSources))]
        [XmlElement("AuthenticationList", typeof(AuthenticationList))]
        public object[] Items;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class Referrer
    {
        [XmlAttribute]
        public string type;
        [XmlText]
        public string Value;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class LocaleInformationSources
    {
        [XmlElement("LocaleInformationSource")]
        public LocaleInformationSource[] LocaleInformationSource;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class LocaleInformationSource
    {
        [XmlAttribute]
        public string type;
        public string Language;
        public string TimeStamp;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class AuthenticationList
    {
        [XmlElement("Authentication")]
        public Authentication[] Authentication;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class Authentication
    {
        [XmlAttribute]
        public string Id;
        public Verification Verification;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class Verification
    {
        [XmlAttribute]
        public string type;
        /// <summary>
        /// The cartridge the verification is for; the reply is matched back to it by Id.
        /// </summary>
        [XmlIgnore]
        public UiElementMapper.UiConsumableLabelCodes colorMarker;
        [XmlElement("VerificationData")]
        public VerificationData[] VerificationData;
    }

    [XmlType(Namespace = AuthenticationRequest.Namespace)]
    public class VerificationData
    {
        [XmlAttribute]
        public string type;
        [XmlText]
        public string Value;
    }
}
