/*
 * Selects one of four fonts, each value using only the top two bits of a byte.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters {
	enum CellFont {
		xlsFont0= 0x00,
		xlsFont1= 0x40,
		xlsFont2= 0x80,
		xlsFont3= 0xC0,
	}
}
