// Substituto das bibliotecas AForge.Video e AForge.Video.DirectShow (que o NuGet nao serve aqui) e da
// propria webcam: lista uma camera simulada, cujos quadros sao desenhados em codigo na resolucao pedida.
// Contem apenas os membros que o formulario CapturaImagemCamera usa.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) => Frame = frame;

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    using AForge.Video;

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }

        public string MonikerString { get; }
    }

    /// <summary>
    /// Dispositivos da categoria pedida: so a camera simulada, para a categoria de entrada de video.
    /// </summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
                Add(new FilterInfo("Camera simulada", "simulada:0"));
        }
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(int width, int height) => FrameSize = new Size(width, height);

        public Size FrameSize { get; }
    }

    public class VideoCaptureDevice
    {
        private Thread _thread;
        private volatile bool _parar;
        private volatile bool _disparo;

        public VideoCaptureDevice(string deviceMoniker)
        {
            VideoResolution = VideoCapabilities[0];
            SnapshotResolution = SnapshotCapabilities[0];
        }

        public event NewFrameEventHandler NewFrame;

        public event NewFrameEventHandler SnapshotFrame;

        public VideoCapabilities[] VideoCapabilities { get; } = { new VideoCapabilities(640, 480), new VideoCapabilities(320, 240) };

        public VideoCapabilities[] SnapshotCapabilities { get; } = { new VideoCapabilities(1280, 720), new VideoCapabilities(800, 600) };

        public VideoCapabilities VideoResolution { get; set; }

        public VideoCapabilities SnapshotResolution { get; set; }

        public bool ProvideSnapshots { get; set; }

        public bool IsRunning => _thread != null && _thread.IsAlive;

        public void Start()
        {
            if (IsRunning) return;
            _parar = false;
            _thread = new Thread(Capturar) { IsBackground = true };
            _thread.Start();
        }

        public void SignalToStop() => _parar = true;

        public void WaitForStop() => _thread?.Join();

        /// <summary>
        /// Pede uma foto, entregue por SnapshotFrame no proximo quadro quando ProvideSnapshots esta ligado.
        /// </summary>
        public void SimulateTrigger() => _disparo = true;

        private void Capturar()
        {
            for (int quadro = 0; !_parar; quadro++)
            {
                Entregar(NewFrame, VideoResolution.FrameSize, quadro);
                if (_disparo && ProvideSnapshots)
                {
                    _disparo = false;
                    Entregar(SnapshotFrame, SnapshotResolution.FrameSize, quadro);
                }
                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Desenha um quadro com um circulo que se move e o numero do quadro; ele eh descartado apos o evento.
        /// </summary>
        private void Entregar(NewFrameEventHandler evento, Size tamanho, int quadro)
        {
            using (var imagem = new Bitmap(tamanho.Width, tamanho.Height))
            {
                using (var g = Graphics.FromImage(imagem))
                {
                    g.Clear(Color.FromArgb(30, 60, (quadro * 5) % 256));
                    int x = quadro * 8 % tamanho.Width;
                    g.FillEllipse(Brushes.Orange, x, tamanho.Height / 3, tamanho.Height / 3, tamanho.Height / 3);
                    g.DrawString($"Quadro {quadro}  {tamanho.Width}x{tamanho.Height}", SystemFonts.DefaultFont, Brushes.White, 10, 10);
                }
                evento?.Invoke(this, new NewFrameEventArgs(imagem));
            }
        }
    }
}
