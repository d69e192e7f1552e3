/*
 * Type converter that makes clDatenFeld_Boolean expandable in a property grid.
 */
using System;
using System.ComponentModel;

namespace Dorririo.VelreNor.FrameWork.Komponenten
{
  public class clDatenFeld_BooleanConverter : TypeConverter
  {
    public override bool GetPropertiesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override PropertyDescriptorCollection GetProperties(
      ITypeDescriptorContext context,
      object value,
      Attribute[] attributes)
    {
      // The context, instance and attribute filter passed in are ignored, so every public property
      // of the type is listed.
      return TypeDescriptor.GetProperties(typeof (clDatenFeld_Boolean));
    }
  }
}
