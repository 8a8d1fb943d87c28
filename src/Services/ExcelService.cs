using AlvoTia.Models;
using AlvoTia.Utils;
using OfficeOpenXml;
using System.Data;

namespace AlvoTia.Services;

public static class ExcelService
{
	/// <summary>
	/// Writes data to a single sheet and saves it at path. A failure is logged and thrown again, so
	/// the caller does not take it for a written file.
	/// </summary>
	public static void ExportToExcel<T>(List<T> data, string path, Dictionary<string, string> columns = null)
	{
		try
		{
			using (var excelPack = new ExcelPackage())
			{
				var worksheet = excelPack.Workbook.Worksheets.Add("Sheet1");
				if(columns != null)
				{
					int columnIndex = 1;
					// Establecer el encabezado con los valores del diccionario
					foreach (var column in columns)
					{
						worksheet.Cells[1, columnIndex].Value = column.Value;
						columnIndex++;
					}

					// Añadir los datos a partir de la fila 2
					int rowIndexAux = 2;
					foreach (var item in data)
					{
						int columnIndexAux = 1;
						// Añadir los datos en las columnas que corresponden a las claves del diccionario
						foreach (var column in columns)
						{
							// The keys must be exact public property names of the item's runtime
							// type; an unknown key throws and the export is abandoned.
							var propValue = item.GetType().GetProperty(column.Key).GetValue(item);
							worksheet.Cells[rowIndexAux, columnIndexAux].Value = propValue;
							columnIndexAux++;
						}

						rowIndexAux++;
					}
				}
				else
				{
					// Usar el método LoadFromCollection si no se proporciona un diccionario
					worksheet.Cells.LoadFromCollection(data, true);
				}				
				// Guardar el archivo
				excelPack.SaveAs(new FileInfo(path));
			}
		}
		catch (Exception ex)
		{
			MyLogger.logger.Error(ex, "Error al exportar a excel");
			throw;
		}
	}
}
