/*
 * Converts arbitrary objects to numbers and dates, turning null, empty or unconvertible input into
 * 0 or cKonst.cDatum.Null instead of throwing. It also makes deep copies by a BinaryFormatter
 * round trip. toDate builds on isNumeric, toInt and the string Left/Right helpers, and both Clone
 * methods use the nested Binder when reading the copy back.
 */
using System;
using System.IO;
using System.Windows.Forms;

using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Dorririo.VelreNor.FrameWork
{
    public static class cObjectExtentions
    {
        /// <summary>
        /// Resolves serialized type names against assemblies already loaded in the current
        /// AppDomain. Only the simple name before the first comma is compared, so version, culture
        /// and key differences are ignored; if no loaded assembly matches, or it lacks the type,
        /// the result is null.
        /// </summary>
        private class Binder : SerializationBinder
        {
            // Herausfinden um welchen Typ es sich im Assembly gerade handelt!
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type resultType = null;
                var ShortAssemblyName = assemblyName.Split(',')[0];
                var Assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var assembly in Assemblies)
                {
                    if (ShortAssemblyName == assembly.FullName.Split(',')[0])
                    {
                        resultType = assembly.GetType(typeName);
                        break;
                    }
                }
                return resultType;
            }
        }
        public static bool isNumeric(this object Value)
        {
            if (Value is null) return false;
            // Parses the ToString form with NumberStyles.Any under invariant rules, so signs,
            // thousands separators, parentheses and exponents count as numeric, e.g. "1,000.5" and
            // "(3)" both give true.
            return decimal.TryParse(Value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out _);
        }
        public static bool isNullOr0(this object Value)
        {
            if (Value is null) 
                return true;
            else if (isNumeric(Value) && Convert.ToDecimal(Value) == 0) 
                return true;
            else 
                return false;
        }
        public static bool IsNullOrEmpty(this object Value)
        {
            if (Value == null)
                return true;
            else if (string.IsNullOrEmpty(Value.ToString()))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns 0 for null or empty text and for anything Convert rejects, so a result of 0 does
        /// not tell a real zero from a failure.
        /// </summary>
        public static decimal toDec(this object Value)
        {
            if (Value.IsNullOrEmpty()) return 0;
            try
            {
                return Convert.ToDecimal(Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static double toDbl(this object Value)
        {
            if (Value.IsNullOrEmpty()) return 0;
            try
            {
                return Convert.ToDouble(Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Convert.ToInt32 rounds fractional numbers to even (2.5 gives 2, 3.5 gives 4), while a
        /// string such as "3.5" throws a FormatException and so yields 0; values out of Int32 range
        /// also yield 0.
        /// </summary>
        public static int toInt(this object Value)
        {
            if (Value.IsNullOrEmpty()) return 0;
            try
            {
                return Convert.ToInt32(Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static long toLong(this object Value)
        {
            if (Value.IsNullOrEmpty()) return 0;
            try
            {
                return Convert.ToInt64(Value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Numbers from 190001 to 210012 are read as yyyymm: the first four digits give the year
        /// and the last two the month, on day 1, or on the month's last day when pMonatsletzer is
        /// set. Everything else goes through Convert.ToDateTime, and a failed conversion returns
        /// cKonst.cDatum.Null.
        /// </summary>
        public static DateTime toDate(this object Value, bool pMonatsletzer = false)
        {
            if (Value == null) return cKonst.cDatum.Null;
            if (Value.isNumeric() && Value.toInt() <= 2100_12 && Value.toInt() >= 1900_01)
            {
                if (pMonatsletzer)
                    return new DateTime(Value.ToString().Left(4).toInt(), Value.ToString().Right(2).toInt(), 1).MonatsEnde();
                else
                    return new DateTime(Value.ToString().Left(4).toInt(), Value.ToString().Right(2).toInt(), 1);
            }
            try
            {
                return Convert.ToDateTime(Value);
            }
            catch (Exception)
            {
                return cKonst.cDatum.Null;
            }
        }
        public static clDatumText DatumText(this object Value)
        {
            return new clDatumText(Value.toDate());
        }

        /// <summary>
        /// Serializes the whole object graph into memory and reads it back as an independent deep
        /// copy, so every type in the graph must be serializable. On any error a message box is
        /// shown and the same instance is returned, so the caller may get the original back.
        /// </summary>
        public static object Clone(this object RealObject)
        {
            using (Stream objectStream = new MemoryStream())
            {
                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(objectStream, RealObject);
                    objectStream.Seek(0, SeekOrigin.Begin);
                    // The Binder only matters for reading, so setting it after Serialize is
                    // enough.
                    binaryFormatter.Binder = new Binder();
                    return binaryFormatter.Deserialize(objectStream);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Beim Klonen der Klasse " + RealObject.GetType().Name + " ist folgender Fehler aufgetreten:" + Environment.NewLine + Environment.NewLine + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return RealObject;
                }
            }
        }
        /// <summary>
        /// Not an extension method; it is called as cObjectExtentions.Clone(value), works like the
        /// object version and casts the copy to T.
        /// </summary>
        public static T Clone<T>(T RealObject)
        {
            using (Stream objectStream = new MemoryStream())
            {
                try
                {
                    IFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(objectStream, RealObject);
                    objectStream.Seek(0, SeekOrigin.Begin);
                    formatter.Binder = new Binder();
                    return (T)formatter.Deserialize(objectStream);

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Beim Klonen der Klasse " + typeof(T).Name + " ist folgender Fehler aufgetreten:" + Environment.NewLine + Environment.NewLine + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return RealObject;
                }
            }
        }
    }
}
