using AForge.Video;
using AForge.Video.DirectShow;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Renberen.FC.Lib
{
    /// <summary>
    /// Oferece suporte para capturar imagens da camera ou webcam.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ProgId("RenberenFCLib.Video"), ComVisible(true)]
    public class Video
    {
        /// <summary>
        /// Representa o nome da imagem na localizacao <see cref="ArquivoImagemLocalizacao"/>.
        /// </summary>
        public string ArquivoImagem { get; set; }

        /// <summary>
        /// Representa a locacalizacao da imagem no computador do usuario.
        /// </summary>
        public string ArquivoImagemLocalizacao { get; set; }

        /// <summary>
        /// Abre o formulario de captura de imagens da camera ou webcam.
        /// </summary>
        /// <param name="pasta">Especifica o valor do caminho onde sera salvo o arquivo de imagem capturado.</param>
        /// <param name="ligado">Especifica o valor repassado ao formulario de captura.</param>
        public void CapturarImagemCameraWebCam(string pasta, int ligado)
        {
            // The form is disposed when the block exits, so its result values must be copied out
            // before then.
            using (CapturaImagemCamera frm = new CapturaImagemCamera(pasta, ligado))
            {
                // Only an OK result updates the properties; on cancel they keep whatever values an
                // earlier call left.
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // Values are copied to plain properties so COM callers can read them after the
                    // form is gone.
                    ArquivoImagem = frm.ArquivoImagem;
                    ArquivoImagemLocalizacao = frm.ArquivoImagemLocalizacao;
                }
            }
        }
    }
}
