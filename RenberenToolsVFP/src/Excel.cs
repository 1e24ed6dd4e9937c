/*
 * Builds a single-sheet .xlsx workbook with ClosedXML for a COM client. CriarWorkBook must run
 * first, after PlanilhaNome and optionally PlanilhaFonte are set. It creates the workbook and the
 * one worksheet that every formatting and value method then writes to. CriarArquivo saves the
 * workbook to ArquivoXlsx and can open it afterwards, and Dispose releases the workbook.
 */
using ClosedXML.Excel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Renberen.Tools.VFP
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("RenberenToolsVFP.Excel")]
    [ComVisible(true)]
    [Description("Classe para tratamento de Arquivos em Excel")]
    public class Excel : IDisposable
    {
        /// <summary>
        /// Both stay null until CriarWorkBook runs. The cell methods and CriarArquivo use them
        /// without a check, so calling any of those first throws NullReferenceException.
        /// </summary>
        private IXLWorkbook _workbook;
        private IXLWorksheet _workSheet;

        public void CriarWorkBook()
        {
            // PlanilhaNome must hold 1 to 30 characters. A 31-character name throws at the next
            // check, before any workbook is created.
            if(string.IsNullOrEmpty(_planilhaNome))
            {
                throw new Exception("Informe o nome da Planilha");
            }

            if(PlanilhaNome.Length > 30)
            {
                throw new Exception("O nome da Planilha deve ter no máximo de 30 caracteres");
            }

            _workbook = new XLWorkbook();
            _workSheet = _workbook.AddWorksheet(_planilhaNome);

            // The font is set on the worksheet's own style, so it applies to the whole sheet
            // rather than cell by cell.
            if (!string.IsNullOrEmpty(_planilhaFonte))
            {
                _workSheet.Style.Font.FontName = _planilhaFonte;
            }
        }

        /// <summary>
        /// These private auto-properties are only backing stores; the public wrappers add the
        /// Description attribute that COM sees.
        /// </summary>
        private string _planilhaNome { get; set; }

        public string PlanilhaNome {
            [Description("Nome da Planilha")]
            get {
                return _planilhaNome;
            }
            set {
                _planilhaNome = value;
            }
        }

        private string _planilhaFonte { get; set; }

        public string PlanilhaFonte
        {
            [Description("Nome da Fonte para Planilha")]
            get
            {
                return _planilhaFonte;
            }

            set
            {
                _planilhaFonte = value;
            }
        }

        private string _arquivoXlsx { get; set; }

        public string ArquivoXlsx
        {
            [Description("Arquivo XLSX que vai ser Criado (Salvo)")]
            get
            {
                return _arquivoXlsx;
            }

            set
            {
                _arquivoXlsx = value;
            }
        }

        private bool _abrirArquivoCriar { get; set; }

        public bool AbrirArquivoCriar
        {
            [Description("Abrir Arquivo após Criar (Salvar)")]
            get
            {
                return _abrirArquivoCriar;
            }

            set
            {
                _abrirArquivoCriar = value;
            }
        }

        /// <summary>
        /// Rows and columns are 1-based, and the width is in ClosedXML's character-width units.
        /// </summary>
        public void ConfigurarTamanhoColunaPorColuna(int nColuna, int nTamanho)
        {
            _workSheet.Column(nColuna).Width = nTamanho;
        }

        public void ConfigurarNegritoLinhaColuna(int nlinha, int nColuna)
        {
            _workSheet.Cell(nlinha, nColuna).Style.Font.Bold = true;
        }

        /// <summary>
        /// celula is an A1-style address such as "B3". Each method of this kind mirrors a
        /// row-and-column overload that acts on the same cell.
        /// </summary>
        public void ConfigurarNegritoCelula(string celula)
        {
            _workSheet.Cell(celula).Style.Font.Bold = true;
        }

        public void ConfigurarTamanhoFonteLinhaColuna(int nlinha, int nColuna, int ntamanho)
        {
            _workSheet.Cell(nlinha, nColuna).Style.Font.FontSize = ntamanho;
        }

        public void ConfigurarTamanhoFonteCelula(string celula, int ntamanho)
        {
            _workSheet.Cell(celula).Style.Font.FontSize = ntamanho;
        }

        public void AdicionarValorLinhaColuna(int nlinha, int nColuna, string valor)
        {
            _workSheet.Cell(nlinha, nColuna).Value = valor;
        }

        public void AdicionarValorCelula(string celula, string valor)
        {
            _workSheet.Cell(celula).Value = valor;
        }

        public void AlinharCentroPorLinhaColuna(int nlinha, int nColuna)
        {
            _workSheet.Cell(nlinha, nColuna).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        }

        public void AlinharEsquerdaPorLinhaColuna(int nlinha, int nColuna)
        {
            _workSheet.Cell(nlinha, nColuna).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        }

        public void AlinharDireitaPorLinhaColuna(int nlinha, int nColuna)
        {
            _workSheet.Cell(nlinha, nColuna).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }

        public void AlinharCentroPorCelula(string celula)
        {
            _workSheet.Cell(celula).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        }

        public void AlinharEsquerdaPorCelula(string celula)
        {
            _workSheet.Cell(celula).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        }

        [Description("Alinhar a Direita por célula")]
        public void AlinharDireitaPorCelula(string celula)
        {
            _workSheet.Cell(celula).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }

        /// <summary>
        /// With AbrirArquivoCriar set, UseShellExecute = true makes Process.Start open the saved
        /// workbook through its file association instead of running it as a program.
        /// </summary>
        public void CriarArquivo()
        {
            _workbook.SaveAs(_arquivoXlsx);

            if (_abrirArquivoCriar)
            {
                Process.Start(new ProcessStartInfo(_arquivoXlsx) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// The null check lets Dispose run even when CriarWorkBook never did; the worksheet belongs
        /// to the workbook and needs no separate release.
        /// </summary>
        public void Dispose()
        {
            _workbook?.Dispose();
        }
    }
}
