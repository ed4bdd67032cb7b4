/*
 * Describes cell formatting: the border lines to draw as combinable bits, and the kind of format
 * setting being applied.
 */
using System;

namespace Rallevex.EnterpriseServices.Calc {	
    [Flags]
	public enum BorderLines {
        None		= 0,
		Top			= 1,
		Left		= 2,
        Right		= 4,
		Bottom		= 8,
        InnerH		= 16,
        InnerV      = 32,
        /// <summary>
        /// Outer is 1+2+4+8 = 15, and Cross is 15+16+32 = 63, which sets every line.
        /// </summary>
        Outer       = Top + Left + Right + Bottom,
        Cross       = Outer + InnerH + InnerV,
	}

    public enum FormatType {
        None,
		BorderLine,
		Align,
		Font,
        ColWidth,
        RowHeight,
        Display
	}
}
