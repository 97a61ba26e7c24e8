using System;
using System.Xml.Serialization;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The cartridge verification request, in the form XmlSerializer writes: a referrer, the
    /// locale and one Authentication per cartridge.
    /// </summary>
    [XmlRoot("AuthenticationRequest")]
    public class AuthenticationRequest
    {
        [XmlElement("Referrer", typeof(Referrer))]
        [XmlElement("LocaleInformationSources", typeof(LocaleInformationSources))]
        [XmlElement("AuthenticationList", typeof(AuthenticationList))]
        public object[] Items;
    }

    public class Referrer
    {
        [XmlAttribute]
        public string type;
        [XmlText]
        public string Value;
    }

    public class LocaleInformationSources
    {
        [XmlElement("LocaleInformationSource")]
        public LocaleInformationSource[] LocaleInformationSource;
    }

    public class LocaleInformationSource
    {
        [XmlAttribute]
        public string type;
        public string Language;
        public string TimeStamp;
    }

    public class AuthenticationList
    {
        [XmlElement("Authentication")]
        public Authentication[] Authentication;
    }

    public class Authentication
    {
        [XmlAttribute]
        public string Id;
        public Verification Verification;
    }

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

    public class VerificationData
    {
        [XmlAttribute]
        public string type;
        [XmlText]
        public string Value;
    }
}
