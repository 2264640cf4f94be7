/*
 * Keeps a Revit add-in current before loading it: startup checks a version endpoint and, when the
 * remote version differs from version.txt or the DLL is missing, downloads a zip and extracts it
 * into a per-user folder. It then loads that DLL and passes startup and shutdown on to the
 * IExternalApplication it creates. Update failures are ignored so a cached DLL still loads, and
 * only a missing DLL stops startup.
 */
using Autodesk.Revit.UI;
using System;
using System.Net.Http;
using System.IO;
using System.Text.Json;
using System.IO.Compression;
using System.Reflection;
using System.Threading.Tasks;

namespace JCLoader
{
    public class Loader : IExternalApplication
    {
        /// <summary>
        /// Default endpoint, used only when the JCLOADER_API environment variable is unset.
        /// </summary>
        private const string ApiVersion = "https://api.plugin-updates.example/api/version";

        private static readonly string PluginDir =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "GalleBex", "plugin");

        private static readonly string PluginDll  = Path.Combine(PluginDir, "PlugInJC.dll");
        private static readonly string VersionFile = Path.Combine(PluginDir, "version.txt");

        private IExternalApplication? _plugin;

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                Directory.CreateDirectory(PluginDir);

                // Blocks Revit startup until the update attempt finishes or fails, so the DLL
                // check below sees any freshly extracted file.
                Task.Run(TryUpdateAsync).Wait();

                // Reached when the update failed and nothing was cached, such as a first run while
                // offline.
                if (!File.Exists(PluginDll))
                {
                    TaskDialog.Show("OBVATO Tools",
                        "Não foi possível baixar o plugin.\nVerifique a conexão com a internet e abra o Revit novamente.");
                    return Result.Failed;
                }

                var assembly = Assembly.LoadFrom(PluginDll);
                // A missing type throws here and lands in the catch below, which shows the error
                // dialog.
                var type = assembly.GetType("PlugInJC.App")
                           ?? throw new Exception("Classe PlugInJC.App não encontrada.");

                // Throws InvalidCastException if the type does not implement IExternalApplication,
                // which the same catch handles.
                _plugin = (IExternalApplication)Activator.CreateInstance(type)!;
                return _plugin.OnStartup(application);
            }
            catch (Exception ex)
            {
                TaskDialog.Show("OBVATO Tools — Erro ao carregar",
                    "Ocorreu um erro ao inicializar o plugin:\n\n" + ex.Message +
                    "\n\nTente abrir o Revit novamente. Se o problema persistir, entre em contato com o suporte.");
                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // _plugin stays null when startup failed early, which yields Succeeded. Errors from
            // the plugin's shutdown are suppressed.
            try { return _plugin?.OnShutdown(application) ?? Result.Succeeded; }
            catch { return Result.Succeeded; }
        }

        private static async Task TryUpdateAsync()
        {
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

                // With no version file the local version is empty, so any non-empty remote version
                // triggers a download.
                var localVersion = File.Exists(VersionFile)
                    ? File.ReadAllText(VersionFile).Trim()
                    : "";

                var json = await http.GetStringAsync(Environment.GetEnvironmentVariable("JCLOADER_API") ?? ApiVersion);
                var info = JsonSerializer.Deserialize<VersionInfo>(json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // An incomplete response leaves the existing files untouched.
                if (info == null || string.IsNullOrEmpty(info.Version) || string.IsNullOrEmpty(info.Url))
                    return;

                // Already up to date and DLL present — nothing to do
                if (info.Version == localVersion && File.Exists(PluginDll))
                    return;

                // Download and extract
                var zipPath = Path.Combine(Path.GetTempPath(), $"PlugInJC-{info.Version}.zip");
                var zipBytes = await http.GetByteArrayAsync(info.Url);
                await File.WriteAllBytesAsync(zipPath, zipBytes);

                // The version file is written only after extraction succeeds, so a failed extract
                // is retried on the next start.
                ZipFile.ExtractToDirectory(zipPath, PluginDir, overwriteFiles: true);
                await File.WriteAllTextAsync(VersionFile, info.Version);

                try { File.Delete(zipPath); } catch { }
            }
            catch { } // offline or API unavailable — fall through to load cached DLL
        }

        /// <summary>
        /// Deserialization ignores case, so lowercase "version" and "url" keys also bind.
        /// </summary>
        private record VersionInfo(string Version, string Url);
    }
}
