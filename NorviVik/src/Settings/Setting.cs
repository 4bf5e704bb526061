/*
 * Holds one named value that XmlSerializer writes as Name and Value elements; Name starts empty
 * and Value null until set, and the parameterless constructor allows deserialization.
 */
namespace NorviVik.Settings
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    class Setting
    {
        public Setting()
        {
        }

        private string _Name = "";
        private object _Value = null;

        [XmlElement]
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        [XmlElement]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
    }
}
