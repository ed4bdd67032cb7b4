/*
 * Says whether a cell value is an integer, another number or text.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters {
	enum ValueTypes {
		xlsInteger= 0,
		xlsNumber= 1,
		xlsText= 2
	};
}
