/*
 * Shows a live preview from a chosen video input device and saves one snapshot as a JPEG in the
 * given folder. On Load, the saved Configuracoes give the form size and the device position.
 * Selecting the device builds a VideoCaptureDevice and fills both resolution lists, and Ligar
 * starts it with the selected resolutions. Frames and snapshots arrive on the camera's thread;
 * they are copied and handed to the UI thread with BeginInvoke, where the preview is swapped or
 * the photo saved, which sets DialogResult.OK. On closing, the camera is stopped and the current
 * size and selections are written back to Configuracoes.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Renberen.FC.Lib
{
    /// <summary>
    /// Formulario que mostra o video da camera ou webcam e salva uma foto como JPEG na pasta informada.
    /// </summary>
    public class CapturaImagemCamera : Form
    {
        private readonly string _pasta;
        private readonly int _ligado;
        /// <summary>
        /// Loaded in the Load handler and read by the device handler, so it must be set before any
        /// device is selected, which the order in CapturaImagemCamera_Load keeps.
        /// </summary>
        private Configuracoes _configuracoes;
        /// <summary>
        /// Its positions match those of cmbDispositivo's items, which is how the selected index
        /// picks the device's MonikerString.
        /// </summary>
        private FilterInfoCollection _dispositivos;
        private VideoCaptureDevice _camera;

        /// <summary>
        /// The Name values are what the tests look up with Controls.Find, so renaming a control
        /// breaks those lookups.
        /// </summary>
        private readonly ComboBox cmbDispositivo = new ComboBox { Name = "cmbDispositivo", DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cmbResolucaoVideo = new ComboBox { Name = "cmbResolucaoVideo", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cmbResolucaoFoto = new ComboBox { Name = "cmbResolucaoFoto", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button btnLigar = new Button { Name = "btnLigar", Text = "Ligar" };
        private readonly Button btnCapturar = new Button { Name = "btnCapturar", Text = "Capturar" };
        /// <summary>
        /// Together with CancelButton, a click or Esc closes the form with DialogResult.Cancel and
        /// leaves ArquivoImagem and ArquivoImagemLocalizacao as they were, since only Salvar sets
        /// them.
        /// </summary>
        private readonly Button btnCancelar = new Button { Name = "btnCancelar", Text = "Cancelar", DialogResult = DialogResult.Cancel };
        private readonly PictureBox pctVideo = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };

        /// <summary>
        /// Representa o nome do arquivo da foto salva.
        /// </summary>
        public string ArquivoImagem { get; private set; }

        /// <summary>
        /// Representa o caminho completo da foto salva.
        /// </summary>
        public string ArquivoImagemLocalizacao { get; private set; }

        /// <param name="pasta">Pasta onde a foto sera salva.</param>
        /// <param name="ligado">Com o valor 1 a camera eh ligada ao abrir o formulario.</param>
        public CapturaImagemCamera(string pasta, int ligado)
        {
            _pasta = pasta;
            _ligado = ligado;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var painel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            painel.Controls.AddRange(new Control[] { cmbDispositivo, cmbResolucaoVideo, cmbResolucaoFoto, btnLigar, btnCapturar, btnCancelar });
            Controls.Add(pctVideo);
            Controls.Add(painel);
            Text = "Captura de Imagem";
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = btnCancelar;
            cmbDispositivo.SelectedIndexChanged += cmbDispositivo_SelectedIndexChanged;
            cmbResolucaoVideo.SelectedIndexChanged += cmbResolucao_SelectedIndexChanged;
            cmbResolucaoFoto.SelectedIndexChanged += cmbResolucao_SelectedIndexChanged;
            btnLigar.Click += (s, e) => Ligar();
            btnCapturar.Click += btnCapturar_Click;
            Load += CapturaImagemCamera_Load;
            FormClosing += CapturaImagemCamera_FormClosing;
        }

        private void CapturaImagemCamera_Load(object sender, EventArgs e)
        {
            _configuracoes = Configuracoes.Load();
            Height = _configuracoes.AlturaFormularioPrincipal;
            Width = _configuracoes.LarguraFormularioPrincipal;

            // With no device found the list stays empty, Selecionar selects nothing and _camera
            // stays null, so Ligar does nothing and Capturar shows the camera-off message.
            _dispositivos = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            foreach (FilterInfo dispositivo in _dispositivos)
                cmbDispositivo.Items.Add(dispositivo.Name);
            // Setting SelectedIndex here raises cmbDispositivo_SelectedIndexChanged, which creates
            // the camera; the Ligar call below depends on that having happened.
            Selecionar(cmbDispositivo, _configuracoes.Dispositivo);

            if (_ligado == 1)
                Ligar();
        }

        /// <summary>
        /// Troca de camera: as listas de resolucoes sao preenchidas com as dela, nas posicoes salvas.
        /// </summary>
        private void cmbDispositivo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ends the previous device's capture thread, if running, before its reference is
            // replaced.
            Desligar();
            _camera = new VideoCaptureDevice(_dispositivos[cmbDispositivo.SelectedIndex].MonikerString);
            _camera.NewFrame += camera_NewFrame;
            _camera.SnapshotFrame += camera_SnapshotFrame;
            // Filling the lists selects the saved positions and so raises
            // cmbResolucao_SelectedIndexChanged, which does nothing here because the camera was
            // just stopped or is new.
            Preencher(cmbResolucaoVideo, _camera.VideoCapabilities, _configuracoes.ResolucaoVideo);
            Preencher(cmbResolucaoFoto, _camera.SnapshotCapabilities, _configuracoes.ResolucaoFoto);
        }

        /// <summary>
        /// Com a camera ligada, uma nova resolucao so vale depois de religa-la.
        /// </summary>
        private void cmbResolucao_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The restart makes Ligar read the newly selected positions; with the camera off, the
            // choice is simply read at the next Ligar.
            if (_camera != null && _camera.IsRunning)
            {
                Desligar();
                Ligar();
            }
        }

        private static void Preencher(ComboBox lista, VideoCapabilities[] resolucoes, int indice)
        {
            lista.Items.Clear();
            foreach (var resolucao in resolucoes)
                lista.Items.Add($"{resolucao.FrameSize.Width} x {resolucao.FrameSize.Height}");
            // Example: a saved position of 9 with two resolutions selects position 0; a saved -1,
            // stored when a list had no selection at closing, also gives 0.
            Selecionar(lista, indice);
        }

        /// <summary>
        /// Uma posicao fora da lista volta para a primeira.
        /// </summary>
        private static void Selecionar(ComboBox lista, int indice)
        {
            if (lista.Items.Count > 0)
                lista.SelectedIndex = indice >= 0 && indice < lista.Items.Count ? indice : 0;
        }

        private void Ligar()
        {
            // Returns quietly with no device or when already running, so a second click on Ligar
            // after the automatic start with _ligado 1 does nothing.
            if (_camera == null || _camera.IsRunning)
                return;

            // Both lists need a selection here; Preencher gives one whenever the device reports at
            // least one capability.
            _camera.VideoResolution = _camera.VideoCapabilities[cmbResolucaoVideo.SelectedIndex];
            _camera.SnapshotResolution = _camera.SnapshotCapabilities[cmbResolucaoFoto.SelectedIndex];
            // Without this the device emits no SnapshotFrame for SimulateTrigger.
            _camera.ProvideSnapshots = true;
            _camera.Start();
        }

        private void Desligar()
        {
            if (_camera != null && _camera.IsRunning)
            {
                _camera.SignalToStop();
                // Blocks the UI thread until the capture thread has ended.
                _camera.WaitForStop();
            }
        }

        /// <summary>
        /// Os quadros chegam na thread da camera e sao descartados depois do evento, por isso sao copiados.
        /// </summary>
        private void camera_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            var quadro = (Bitmap)eventArgs.Frame.Clone();
            // BeginInvoke, unlike Invoke, lets the camera thread go on without waiting for the UI
            // thread; with Invoke, Desligar's WaitForStop on the UI thread and the camera thread
            // would wait on each other.
            BeginInvoke((Action)(() =>
            {
                // Disposes the previous copied frame so each replaced preview releases its bitmap.
                pctVideo.Image?.Dispose();
                pctVideo.Image = quadro;
            }));
        }

        private void btnCapturar_Click(object sender, EventArgs e)
        {
            if (_camera == null || !_camera.IsRunning)
            {
                MessageBox.Show(this, "A camera esta desligada. Clique em Ligar antes de capturar.", Text);
                return;
            }

            // Only requests a photo; it arrives later on the camera thread through
            // camera_SnapshotFrame.
            _camera.SimulateTrigger();
        }

        private void camera_SnapshotFrame(object sender, NewFrameEventArgs eventArgs)
        {
            var foto = (Bitmap)eventArgs.Frame.Clone();
            // Salvar is moved to the UI thread because it sets DialogResult on the form.
            BeginInvoke((Action)(() => Salvar(foto)));
        }

        private void Salvar(Bitmap foto)
        {
            Directory.CreateDirectory(_pasta);
            // The timestamp runs from year to milliseconds, 17 digits, so names sort in capture
            // order and two captures in the same second still differ.
            ArquivoImagem = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg";
            ArquivoImagemLocalizacao = Path.Combine(_pasta, ArquivoImagem);
            // The copy made in camera_SnapshotFrame is disposed here, after saving.
            using (foto)
                foto.Save(ArquivoImagemLocalizacao, ImageFormat.Jpeg);
            // For a form shown with ShowDialog this closes it, which runs
            // CapturaImagemCamera_FormClosing.
            DialogResult = DialogResult.OK;
        }

        private void CapturaImagemCamera_FormClosing(object sender, FormClosingEventArgs e)
        {
            Desligar();
            // Saves a new object holding only the current values; a list with no selection stores
            // -1, which Selecionar turns into 0 on the next Load.
            new Configuracoes
            {
                AlturaFormularioPrincipal = Height,
                LarguraFormularioPrincipal = Width,
                Dispositivo = cmbDispositivo.SelectedIndex,
                ResolucaoVideo = cmbResolucaoVideo.SelectedIndex,
                ResolucaoFoto = cmbResolucaoFoto.SelectedIndex
            }.Save();
        }
    }
}
