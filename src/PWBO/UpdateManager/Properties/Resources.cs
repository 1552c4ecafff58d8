using System.Drawing;
using System.Reflection;

namespace PWBO.UpdateManager.Properties
{
  /// <summary>Images embedded in the assembly.</summary>
  internal static class Resources
  {
    private static Bitmap s_Overlay;

    /// <summary>Overlay drawn over the icon of a catalogue node that comes from an update.</summary>
    internal static Bitmap UPMGN_OVERLAY_32x32
    {
      get
      {
        if (s_Overlay == null)
        {
          s_Overlay = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("PWBO.UpdateManager.Resources.UPMGN_OVERLAY_32x32.png"));
        }
        return s_Overlay;
      }
    }
  }
}
