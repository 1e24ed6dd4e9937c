/*
 * Writes a sheet through the Excel class using both row/column and cell-address calls, saves it,
 * and reopens the file with ClosedXML to check each value, font, bold flag, font size, column
 * width and alignment. The second test runs only the sheet-name check of CriarWorkBook.
 */
using ClosedXML.Excel;
using Renberen.Tools.VFP;
using System;
using System.IO;
using Xunit;

namespace Renberen.Testes
{
    public class ExcelTestes
    {
        [Fact]
        public void CriarArquivoGravaPlanilhaComValoresEEstilos()
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            // The calls go CriarWorkBook first and CriarArquivo last; the using block disposes the
            // object before the file is reopened below.
            using (var excel = new Excel { PlanilhaNome = "Clientes", PlanilhaFonte = "Arial", ArquivoXlsx = arquivo })
            {
                excel.CriarWorkBook();
                // Row comes before column: (1, 1) is A1, read back below as "Nome".
                excel.AdicionarValorLinhaColuna(1, 1, "Nome");
                excel.AdicionarValorCelula("B1", "Cidade");
                excel.AdicionarValorCelula("A2", "Ana");
                excel.ConfigurarNegritoLinhaColuna(1, 1);
                excel.ConfigurarNegritoCelula("B1");
                excel.ConfigurarTamanhoFonteLinhaColuna(1, 1, 14);
                excel.ConfigurarTamanhoFonteCelula("B1", 16);
                excel.ConfigurarTamanhoColunaPorColuna(2, 30);
                excel.AlinharCentroPorLinhaColuna(1, 1);
                excel.AlinharDireitaPorCelula("B1");
                excel.AlinharEsquerdaPorCelula("A2");
                excel.CriarArquivo();
            }

            using (var workbook = new XLWorkbook(arquivo))
            {
                var planilha = workbook.Worksheet("Clientes");
                var a1 = planilha.Cell("A1");
                // Cell(1, 2) is row 1, column 2, the B1 written by address.
                var b1 = planilha.Cell(1, 2);
                Assert.Equal(new[] { "Nome", "Cidade", "Ana" }, new[] { a1.GetString(), b1.GetString(), planilha.Cell("A2").GetString() });
                // A2 gets no font call of its own, so this checks that PlanilhaFonte is the
                // default for the sheet.
                Assert.Equal("Arial", planilha.Cell("A2").Style.Font.FontName);
                Assert.True(a1.Style.Font.Bold && b1.Style.Font.Bold);
                // Bold must stay on the two cells it was set on.
                Assert.False(planilha.Cell("A2").Style.Font.Bold);
                Assert.Equal(new[] { 14.0, 16.0 }, new[] { a1.Style.Font.FontSize, b1.Style.Font.FontSize });
                // Column 2 is B, sized with ConfigurarTamanhoColunaPorColuna above.
                Assert.Equal(30, planilha.Column(2).Width);
                Assert.Equal(XLAlignmentHorizontalValues.Center, a1.Style.Alignment.Horizontal);
                Assert.Equal(XLAlignmentHorizontalValues.Right, b1.Style.Alignment.Horizontal);
                Assert.Equal(XLAlignmentHorizontalValues.Left, planilha.Cell("A2").Style.Alignment.Horizontal);
            }
        }

        [Theory]
        [InlineData(null, "Informe o nome da Planilha")]
        [InlineData("Uma planilha com nome comprido", null)]
        [InlineData("Uma planilha com nome compridoo", "O nome da Planilha deve ter no máximo de 30 caracteres")]
        public void NomeDaPlanilhaEhValidado(string nome, string mensagem)
        {
            // Record.Exception returns null when nothing is thrown, so a null expected message
            // means the name was accepted.
            var erro = Record.Exception(() => new Excel { PlanilhaNome = nome }.CriarWorkBook());
            Assert.Equal(mensagem, erro?.Message);
        }
    }
}
