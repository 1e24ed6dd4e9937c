/*
 * Drives the capture form through Video the way a user would: AoAbrir waits for the form to appear
 * and then acts on its controls, found by Name. One test saves a photo and checks its format and
 * size, one cancels with the camera off, and two check that Configuracoes load defaults and keep
 * what the form saved at closing.
 */
using Renberen.FC.Lib;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Renberen.Testes
{
    /// <summary>
    /// Abrem o formulario de captura e usam o arquivo de configuracoes: ficam numa so classe para nao rodarem juntos.
    /// </summary>
    public class VideoTestes
    {
        private readonly string _pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Executa a acao no formulario de captura logo que ele abre, como faria o usuario.
        /// </summary>
        private static void AoAbrir(Action<CapturaImagemCamera> acao)
        {
            // A Windows Forms timer, so Tick runs on the UI thread and may touch controls; it only
            // ticks while a message loop runs, which is why it is set up before the call that
            // opens the form.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                var frm = Application.OpenForms.OfType<CapturaImagemCamera>().FirstOrDefault();
                if (frm == null) return;
                // Disposing on the first tick that finds the form makes the action run once.
                timer.Dispose();
                acao(frm);
            };
            timer.Start();
        }

        /// <summary>
        /// Searching children is needed because the controls sit inside the panel; a missing name
        /// throws at [0].
        /// </summary>
        private static T Controle<T>(Form frm, string nome) where T : Control => (T)frm.Controls.Find(nome, true)[0];

        [Fact]
        public void CapturarSalvaJpegNaResolucaoDaFotoEscolhida()
        {
            var video = new Video();
            AoAbrir(frm =>
            {
                // With the camera listed in stubs/AForge, position 1 of the photo list is 800 x
                // 600, the size checked below; changing it while the camera runs restarts it with
                // that size.
                Controle<ComboBox>(frm, "cmbResolucaoFoto").SelectedIndex = 1;
                Controle<Button>(frm, "btnCapturar").PerformClick();
            });
            // Passing 1 starts the camera on Load, so Capturar does not stop at the camera-off
            // message.
            video.CapturarImagemCameraWebCam(_pasta, 1);

            Assert.Equal(Path.Combine(_pasta, video.ArquivoImagem), video.ArquivoImagemLocalizacao);
            using (var foto = Image.FromFile(video.ArquivoImagemLocalizacao))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, foto.RawFormat.Guid);
                Assert.Equal(new Size(800, 600), foto.Size);
            }
        }

        [Fact]
        public void CancelarDesligadoMantemOsValoresAnteriores()
        {
            var video = new Video { ArquivoImagem = "anterior.jpg", ArquivoImagemLocalizacao = "/anterior.jpg" };
            AoAbrir(frm => Controle<Button>(frm, "btnCancelar").PerformClick());
            video.CapturarImagemCameraWebCam(_pasta, 0);

            Assert.Equal("anterior.jpg", video.ArquivoImagem);
            Assert.Equal("/anterior.jpg", video.ArquivoImagemLocalizacao);
            // The folder is only created when a photo is saved.
            Assert.False(Directory.Exists(_pasta));
        }

        [Fact]
        public void SemArquivoCarregaOsPadroes()
        {
            // Removes the settings file so Load has nothing to read.
            File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Renberen.FC.Lib.Config.json");
            var configuracoes = Configuracoes.Load();

            Assert.Equal(new[] { 572, 718, 0, 0, 0 }, new[] { configuracoes.AlturaFormularioPrincipal, configuracoes.LarguraFormularioPrincipal,
                configuracoes.Dispositivo, configuracoes.ResolucaoVideo, configuracoes.ResolucaoFoto });
        }

        [Fact]
        public void FormularioVoltaComOQueSalvouAoFechar()
        {
            // 9 lies past the two photo resolutions, so the form opens with position 0; the device
            // position keeps its default.
            new Configuracoes { AlturaFormularioPrincipal = 400, LarguraFormularioPrincipal = 500, ResolucaoVideo = 1, ResolucaoFoto = 9 }.Save();
            int[] aberto = null, reaberto = null;
            Func<CapturaImagemCamera, int[]> ler = frm => new[] { frm.Height, frm.Width,
                Controle<ComboBox>(frm, "cmbResolucaoVideo").SelectedIndex, Controle<ComboBox>(frm, "cmbResolucaoFoto").SelectedIndex };

            AoAbrir(frm =>
            {
                aberto = ler(frm);
                // Size is width 650, height 450; ler reads height first, so the reopened form
                // gives 450, 650.
                frm.Size = new Size(650, 450);
                Controle<ComboBox>(frm, "cmbResolucaoFoto").SelectedIndex = 1;
                frm.Close();
            });
            // Passing 0 keeps the camera off, so changing the photo list restarts nothing.
            new Video().CapturarImagemCameraWebCam(_pasta, 0);
            AoAbrir(frm =>
            {
                reaberto = ler(frm);
                frm.Close();
            });
            new Video().CapturarImagemCameraWebCam(_pasta, 0);

            // Uma resolucao fora da lista volta para a primeira.
            Assert.Equal(new[] { 400, 500, 1, 0 }, aberto);
            // Video position 1 came from the file and photo position 1 from the change before
            // closing; both survived the save in FormClosing.
            Assert.Equal(new[] { 450, 650, 1, 1 }, reaberto);
        }
    }
}
