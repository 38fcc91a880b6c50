/*
 * Converts values to and from XElement text. AddElement appends a child element holding the value.
 * Each GetValue method reads an element back through XElement's explicit conversion operators,
 * which parse with XmlConvert and so ignore the current culture.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace _briteRia.Helpers
{
    /// <summary>
    /// Writes and reads the simple property values of BaseSerializeObject. XElement keeps DateTime,
    /// double, float, decimal and bool in XmlConvert's invariant round-trip form and enums by name.
    /// </summary>
    public static class XElementExtensions
    {
        public static void AddElement(this XElement pElement, string pName, object pValue)
        {
            // Ints and longs are turned into invariant text before the element is built; every
            // other value goes to the XElement constructor unchanged.
            if (pValue is int || pValue is long)
            {
                pValue = Convert.ToString(pValue, CultureInfo.InvariantCulture);
            }
            pElement.Add(new XElement(pName, pValue));
        }

        public static Guid GetValueGuid(this XElement pElement)
        {
            // Like the other getters, this throws FormatException on text that does not parse and
            // ArgumentNullException when pElement is null.
            return (Guid)pElement;
        }

        public static DateTime GetValueDateTime(this XElement pElement)
        {
            return (DateTime)pElement;
        }

        public static int GetValueInt(this XElement pElement)
        {
            return (int)pElement;
        }

        public static long GetValueLong(this XElement pElement)
        {
            return (long)pElement;
        }

        public static bool GetValueBool(this XElement pElement)
        {
            // The element text is lowercased before parsing, so "True", "false", "1" and "0" all
            // parse.
            return (bool)pElement;
        }

        public static double GetValueDouble(this XElement pElement)
        {
            return (double)pElement;
        }

        public static decimal GetValueDecimal(this XElement pElement)
        {
            return (decimal)pElement;
        }

        public static float GetValueFloat(this XElement pElement)
        {
            return (float)pElement;
        }
    }
}
