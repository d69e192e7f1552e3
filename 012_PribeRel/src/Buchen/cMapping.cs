using System;

namespace PribeRel.Buchen
{
    /// <summary>
    /// How a mapped property is treated when it is transferred.
    /// </summary>
    public static class cMapping
    {
        public enum enBehandlung
        {
            immer,
            nur_lesen
        }
    }

    /// <summary>
    /// Names the field a property maps to and how it is treated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MappingAttribute : Attribute
    {
        public MappingAttribute(string feldname, cMapping.enBehandlung behandlung)
        {
            this.Feldname = feldname;
            this.Behandlung = behandlung;
        }

        public string Feldname { get; private set; }
        public cMapping.enBehandlung Behandlung { get; private set; }
    }
}
