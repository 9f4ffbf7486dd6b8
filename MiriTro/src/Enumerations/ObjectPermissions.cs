/*
 * XmlEnum makes XML serialization write each permission as its numeric text.
 */
using System;

namespace MiriTro.Enumerations
{
    [Serializable]
    public enum ObjectPermissions
    {
        [System.Xml.Serialization.XmlEnum("1")]
        ReadOnly = 1,
        [System.Xml.Serialization.XmlEnum("2")]
        Masked = 2
    }
}
