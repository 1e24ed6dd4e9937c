using Newtonsoft.Json;
using System;
using System.IO;

namespace Renberen.FC.Lib
{
    /// <summary>
    /// Representa as configuracoes do formulario "CapturaImagemCamera" utilizadas na sessao atual do aplicativo.
    /// Ela eh utilizada para salvar e carregar automaticamente as configuracoes do usuario.
    /// </summary>
    public class Configuracoes
    {
        /// <summary>
        /// Obtem ou define a altura do formulario principal do aplicativo.
        /// O valor padrao eh 572.
        /// </summary>
        public int AlturaFormularioPrincipal { get; set; }

        /// <summary>
        /// Obtem ou define a largura do formulario principal do aplicativo.
        /// O valor padrao eh 718.
        /// </summary>
        public int LarguraFormularioPrincipal { get; set; }

        /// <summary>
        /// Obtem ou define a configuracao da ultima camera usada em alguma sessao de execucao do aplicativo.
        /// </summary>
        public int Dispositivo { get; set; }

        /// <summary>
        /// Obtem ou define a configuracao da ultima resolucao do video usada no aplicativo.
        /// </summary>
        public int ResolucaoVideo { get; set; }

        /// <summary>
        /// Obtem ou define a configuracao da ultima resolucao da foto usada no aplicativo.
        /// </summary>
        public int ResolucaoFoto { get; set; }

        /// <summary>
        /// Leading backslash is needed because this is appended directly to the ApplicationData
        /// folder path, which has no trailing separator.
        /// </summary>
        private static string fileJson = "\\Renberen.FC.Lib.Config.json";

        /// <summary>
        /// Shared single instance returned by Load on failure, so changes made to that result alter
        /// the defaults for every later failed load.
        /// </summary>
        private static readonly Configuracoes DefaultSettings = new Configuracoes()
        {
            AlturaFormularioPrincipal = 572,
            LarguraFormularioPrincipal = 718,
            Dispositivo = 0,
            ResolucaoVideo = 0,
            ResolucaoFoto = 0
        };

        /// <summary>
        /// Carrega as configuracoes salvas do aplicativo.
        /// </summary>
        /// <returns>Retorna um <see cref="Configuracoes"/> carregado com as ultimas configuracoes salvas do aplicativo.</returns>
        public static Configuracoes Load()
        {
            // Any failure, such as a missing file on first run, unreadable content or invalid
            // JSON, falls back to the defaults instead of propagating.
            try
            {
                // A file holding only the JSON literal null deserializes to null without throwing,
                // so callers can receive null here.
                return JsonConvert.DeserializeObject<Configuracoes>(File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + fileJson));
            }
            catch(Exception)
            {
                // Default size is 572 high by 718 wide, with device and both resolutions at index
                // 0.
                return DefaultSettings;
            }
        }

        /// <summary>
        /// Salva todas as configuracoes atuais utilizadas pelo aplicativo.
        /// </summary>
        public void Save()
        {
            // Overwrites the whole file with indented JSON; unlike Load, any IO error propagates
            // to the caller.
            File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + fileJson, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
