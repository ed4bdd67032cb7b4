/*
 * Values 0 to 4 pick an alignment or fill, while 8 through 128 are single bits that can be OR'ed
 * on top.
 */
using System;

namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters {
    [Flags]
    enum CellAlignment {
		xlsGeneralAlign= 0,
		xlsLeftAlign= 1,
		xlsCentreAlign= 2,
		xlsRightAlign= 3,
		xlsFillCell= 4,
		xlsLeftBorder= 8,
		xlsRightBorder = 16,
		xlsTopBorder= 32,
		xlsBottomBorder= 64,
		xlsShaded= 128
    }
}
