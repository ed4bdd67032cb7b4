/*
 * Cell protection bits; Locked|Hidden combines to 0xC0.
 */
using System;

namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters {
    [Flags]
	enum CellHiddenLocked {
		xlsNormal= 0x00,
		xlsLocked= 0x40,
		xlsHidden= 0x80,
	}
}
