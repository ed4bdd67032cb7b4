/*
 * Names the four page margins by fixed numeric codes, 38 through 41.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters {
	enum MarginTypes {
		xlsLeftMargin= 38,
		xlsRightMargin= 39,
		xlsTopMargin= 40,
		xlsBottomMargin= 41
	};	
}
