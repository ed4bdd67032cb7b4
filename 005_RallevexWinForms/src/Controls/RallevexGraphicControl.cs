/*
 * Base control for custom drawing: it paints everything itself, opaquely and double-buffered,
 * redraws on resize, and can neither take focus nor host child controls.
 */
using System.Windows.Forms;

namespace Rallevex.WinForms.Controls
{
	public class RallevexGraphicControl : Control
	{
		public RallevexGraphicControl()
		{
			//设置控件样式以优化显示
			TabStop = false;
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque
				| ControlStyles.ResizeRedraw | ControlStyles.StandardClick | ControlStyles.StandardDoubleClick
				| ControlStyles.AllPaintingInWmPaint | ControlStyles.CacheText | ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ContainerControl | ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor, false);
		}
	}
}
