/*
 * Reads typed values from page input controls and keeps string values in HttpContext.Items, which
 * lasts one request, reading them back as integers.
 */
using Microsoft.SharePoint;
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Linq;
using ALREVIO.Warmup.Web.UI;

namespace ALREVIO.Warmup.Helper
{
  public static class Extensions
  {
    public static T1 GetValue<T, T1>(this WebControl control) where T : WebControl
    {
      // Branch on T's simple name, not the control's runtime type; a mismatched control throws
      // InvalidCastException, and an unlisted T yields default(T1).
      switch (typeof(T).Name)
      {
        case "TextBox":
          return (T1)(object)((TextBox)control).Text;
        case "CheckBox":
          return (T1)(object)((CheckBox)control).Checked;
        case "TimePicker":
          return (T1)(object)((TimePicker)control).Value;
        case "DropDownList":
          return (T1)(object)((DropDownList)control).SelectedValue;
        default:
          return default(T1);
      }
    }

    public static void UpdateOrInsertCache(this HttpContext context, string cacheKey, string value)
    {
      if (!context.Items.Contains(cacheKey))
      {
        context.Items.Add(cacheKey, value);  
      }
      else
      {
        context.Items[cacheKey] = value;
      }
    }

    public static T GetFromCache<T>(this HttpContext context, string cacheKey)
    {
      if (!context.Items.Contains(cacheKey)) return default (T);
      // Only Int32 is handled: a stored "15" returns 15, a missing key returns default, and any
      // other T throws.
      if (typeof(T).FullName == typeof(Int32).FullName)
      {
        return (T) (object) int.Parse((string) context.Items[cacheKey]);
      }

      throw new NotImplementedException("Type '" + typeof(T).FullName + "' is not implemented");
    }
  }
}
