/*
 * Maps an object's public read/write properties of a fixed set of scalar types to and from child
 * elements of an XML element named after the object's runtime type. Both directions filter
 * properties with IsSimplePropertyType and both skip Id, so Id is never written or read. The three
 * DeserializeXml overloads all end in the XElement one. That overload checks the element name
 * before DeSerializeXmlSimpleProperties writes values back through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace _briteRia.Helpers
{
    public class BaseSerializeObject
    {
        #region Serialization

        public virtual System.Xml.Linq.XElement SerializeXml()
        {
            // GetType returns the runtime type, so a subclass instance produces an element named
            // after the subclass, not BaseSerializeObject.
            String lOwnTagName = this.GetType().Name;
            XElement xml = new XElement(lOwnTagName);
            SerializeXmlSimpleProperties(xml);
            return xml;
        }

        public virtual void DeserializeXml(System.Xml.Linq.XDocument pDocument)
        {
            // Element searches only the document's direct children, i.e. the root, so a root with
            // another name yields null and the exception below.
            XElement lBaseSerializeObject = pDocument.Element(GetType().Name);

            if (lBaseSerializeObject == null)
            {
                throw new Exception("Unexpected element name during deserialization");
            }

            DeserializeXml(lBaseSerializeObject);
        }

        public virtual void DeserializeXml(System.Xml.Linq.XElement pElement)
        {
            String lOwnTagName = this.GetType().Name;
            // The string converts to an XName with no namespace, so an element carrying any
            // namespace fails this check.
            if (pElement.Name != lOwnTagName)
            {
                throw new Exception("Unexpected element name during serialization" + lOwnTagName + " <> " + pElement.Name);
            }

            DeSerializeXmlSimpleProperties(pElement);
        }

        public virtual void DeserializeXml(String pElement)
        {
            // Parse throws on malformed XML before any property is touched; the call below is
            // virtual, so a subclass override of the XElement overload still runs.
            XElement lMainElement = XElement.Parse(pElement);
            this.DeserializeXml(lMainElement);
        }

        public void SerializeXmlSimpleProperties(System.Xml.Linq.XElement pElement)
        {
            this.SerializeXmlSimpleProperties(pElement, "Id");
        }

        public void SerializeXmlSimpleProperties(System.Xml.Linq.XElement pElement, params string[] pIgnoreProperties)
        {
            List<string> lIgnoreProperties = new List<string>();
            if (pIgnoreProperties != null)
            {
                foreach (var lTag in pIgnoreProperties)
                {
                    lIgnoreProperties.Add(lTag);
                }
            }
            // Id is forced into the ignore list, so passing ("Name") skips both Name and Id, and
            // passing nothing or null still skips Id.
            if (!lIgnoreProperties.Contains("Id"))
            {
                lIgnoreProperties.Add("Id");
            }

            // GetProperties without binding flags returns only public instance properties,
            // inherited ones included; nullable types such as int? fail IsSimplePropertyType and
            // are skipped.
            foreach (PropertyInfo F in this.GetType().GetProperties())
            {
                string lPropertyName = F.Name;
                if (F.CanWrite)
                {
                    if (F.CanRead)
                    {
                        if (IsSimplePropertyType(F.PropertyType))
                        {
                            if (!lIgnoreProperties.Contains(lPropertyName))
                            {
                                object lValue = F.GetValue(this, null);

                                // Each kept property becomes one child element named after it,
                                // added through the AddElement extension with the property's
                                // current value.
                                pElement.AddElement(lPropertyName, lValue);
                            }
                        }
                    }
                }
            }
        }

        public void DeSerializeXmlSimpleProperties(System.Xml.Linq.XElement pElement)
        {
            PropertyInfo[] lPropertyInfoList = this.GetType().GetProperties();

            List<PropertyInfo> lListProperties = new List<PropertyInfo>();
            foreach (PropertyInfo F in lPropertyInfoList)
            {
                //Only simple properties
                if (F.CanWrite && F.CanRead && IsSimplePropertyType(F.PropertyType) && F.Name != "Id")
                {
                    lListProperties.Add(F);
                }
            }

            {
                foreach (XElement fElement in pElement.Elements())
                {
                    // SingleOrDefault throws if more than one listed property has the element's
                    // name; elements matching no listed property are ignored, and properties with
                    // no matching element keep their current value.
                    PropertyInfo f = lListProperties.SingleOrDefault(x => x.Name == fElement.Name);
                    if (f != null)
                    {
                        Type lPropertyType = f.PropertyType;
                        object lPropertyValue = null;

                        // The checks are separate ifs, but the types exclude one another, so at
                        // most one branch sets lPropertyValue; every type IsSimplePropertyType
                        // accepts has a branch here.
                        if (lPropertyType == typeof(System.String))
                        {
                            lPropertyValue = fElement.Value;
                        }
                        if (lPropertyType == typeof(System.Guid))
                        {
                            lPropertyValue = fElement.GetValueGuid();
                        }

                        if (lPropertyType == typeof(System.DateTime))
                            {
                                lPropertyValue = fElement.GetValueDateTime();
                            }
                            if (lPropertyType == typeof(System.Int32))
                            {
                                lPropertyValue = fElement.GetValueInt();
                            }
                            if (lPropertyType == typeof(System.Int64))
                            {
                                lPropertyValue = fElement.GetValueLong();
                            }
                            if (lPropertyType == typeof(System.Boolean))
                            {
                                lPropertyValue = fElement.GetValueBool();
                            }
                            if (lPropertyType == typeof(System.Double))
                            {
                                lPropertyValue = fElement.GetValueDouble();
                            }
                            if (lPropertyType == typeof(System.Decimal))
                            {
                                lPropertyValue = fElement.GetValueDecimal();
                            }
                            if (lPropertyType == typeof(System.Single))
                            {
                                lPropertyValue = fElement.GetValueFloat();
                            }
                            // Enum text is parsed ignoring case, so "red" matches a member named
                            // Red; a name not in the enum makes Enum.Parse throw, and empty text
                            // leaves lPropertyValue null.
                            if (lPropertyType.IsEnum)
                            {
                                string lString = fElement.Value;
                                if (!string.IsNullOrEmpty(lString))
                                {
                                    lPropertyValue = Enum.Parse(lPropertyType, lString, true);
                                }
                            }

                            // Values are assigned per element in document order, so when an
                            // element name repeats, the last one's value is what remains.
                            f.SetValue(this, lPropertyValue, null);
                        
                    }

                }
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Returns true for exactly Guid, String, DateTime, Int32, Int64, Boolean, Double, Single,
        /// Decimal and any enum type; the comparison is by exact type, so nullable wrappers and
        /// other numerics such as Int16 return false.
        /// </summary>
        public Boolean IsSimplePropertyType(Type pType)
        {
            bool lResult = false;

            if (pType == typeof(System.Guid))
            {
                lResult = true;
            }

            if (pType == typeof(System.String))
            {
                lResult = true;
            }
            if (pType == typeof(System.DateTime))
            {
                lResult = true;
            }
            if (pType == typeof(System.Int32))
            {
                lResult = true;
            }
            if (pType == typeof(System.Int64))
            {
                lResult = true;
            }
            if (pType == typeof(System.Boolean))
            {
                lResult = true;
            }
            if (pType == typeof(System.Double))
            {
                lResult = true;
            }
            if (pType == typeof(System.Single))
            {
                lResult = true;
            }
            if (pType == typeof(System.Decimal))
            {
                lResult = true;
            }
            if (pType.IsEnum)
            {
                lResult = true;
            }
            return lResult;
        }
        #endregion
    }
}
