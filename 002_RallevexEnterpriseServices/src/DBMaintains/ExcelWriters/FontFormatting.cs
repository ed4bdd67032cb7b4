/*
 * Byte-sized font style bits, so Bold|Italic is 0x03.
 */
using System;

namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters {
    [Flags]
	enum FontFormatting : byte {
		xlsNoFormat= 0x00,
		xlsBold= 0x01,
		xlsItalic= 0x02,
		xlsUnderline= 0x04,
		xlsStrikeout= 0x08
	};
}
