using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Example
{
    /// <summary>
    /// Example host: does the video-surveillance host's part and no more. It loads the plugin
    /// assembly from its path, uses Plugins.Main by reflection only, feeds it the frames of a
    /// folder as a camera would and saves what comes back.
    /// Usage: Host.exe CONFIGURATION [FRAMES_FOLDER OUTPUT_FOLDER [PAUSE_MS]] [--configure]
    /// </summary>
    static class Host
    {
        [STAThread]
        static int Main(string[] args)
        {
            bool configure = args.Contains("--configure");
            string[] rest = args.Where(a => a != "--configure").ToArray();
            if (rest.Length != 1 && rest.Length != 3 && rest.Length != 4)
            {
                Console.Error.WriteLine("Usage: Host.exe CONFIGURATION [FRAMES_FOLDER OUTPUT_FOLDER [PAUSE_MS]] [--configure]");
                return 2;
            }

            string pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PeopleCounter.dll");
            Type type = Assembly.LoadFrom(pluginPath).GetType("Plugins.Main");
            object plugin = Activator.CreateInstance(type);
            type.GetProperty("Configuration").SetValue(plugin, rest[0]);

            string[] frames = rest.Length < 3 ? new string[0] :
                Directory.GetFiles(rest[1]).Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                    f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            int pause = rest.Length == 4 ? int.Parse(rest[3]) : 100;
            if (frames.Length > 0) Directory.CreateDirectory(rest[2]);

            for (int i = 0; i < frames.Length; i++)
            {
                using (var file = Image.FromFile(frames[i]))
                using (var frame = new Bitmap(file))
                using (var shown = (Bitmap)type.GetMethod("ProcessFrame").Invoke(plugin, new object[] { frame }))
                {
                    shown.Save(Path.Combine(rest[2], Path.GetFileName(frames[i])), file.RawFormat);
                    string alert = (string)type.GetField("Alert").GetValue(plugin);
                    if (!String.IsNullOrEmpty(alert)) Console.WriteLine(Path.GetFileName(frames[i]) + ": " + alert);
                }
                Thread.Sleep(pause);
                // The dialog opens once the first frame has reached its preview.
                if (configure && i == 0) { Configure(type, plugin); configure = false; }
            }
            if (configure) Configure(type, plugin);

            type.GetMethod("Dispose").Invoke(plugin, null);
            return 0;
        }

        static void Configure(Type type, object plugin)
        {
            Console.WriteLine((string)type.GetMethod("Configure").Invoke(plugin, null));
        }
    }
}
