using System.Windows.Forms;
using PWID.Interfaces;

namespace PWBO.UpdateManager.Controls
{
  /// <summary>
  /// About screen of a catalogue node of the update catalogue: the node's icon, name, vendor, DTM
  /// version and date, and description.
  /// </summary>
  public class ctrlAboutCatalogueNode : UserControl
  {
    public ctrlAboutCatalogueNode(IQuaneVelCatalogueNode node)
    {
      FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
      panel.Controls.Add(new PictureBox { Image = node.Icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
      foreach (string text in new[] { node.Name, node.Vendor, "DTM version " + node.DTMVersion + " of " + node.DTMVersionDate, node.Description })
      {
        panel.Controls.Add(new Label { Text = text, AutoSize = true });
      }
      Controls.Add(panel);
      AutoSize = true;
    }
  }
}
