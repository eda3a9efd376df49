/*
 * Appends timestamped messages to RevitPluginLog.txt in the user's Personal folder and, on
 * request, also shows them in a Windows Forms message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace GISRevitPlugin
{
    class logger
    {
        private static readonly string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RevitPluginLog.txt");

        public static void Log(string message, int msgBox = 0)
        {
            try
            {
                // A new writer opens the file in append mode on each call, creating it if absent,
                // and closes it before any dialog appears.
                using (StreamWriter sw = new StreamWriter(logFilePath, true))
                {
                    sw.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}");
                }
            }
            catch (Exception ex)
            {
                // Mostrar error si no se puede escribir en el log
                TaskDialog.Show("Error", $"No se pudo escribir en el log: {ex.Message}");
            }

            // The message box is shown even when writing failed: 1 is information, 2 warning and 3
            // error. The default 0, or any other value, only logs.
            if (msgBox > 0)
            {
                switch (msgBox)
                {
                    case 1:// Modo INFORMATION
                        MessageBox.Show(message, "GISRevitPlugin", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    case 2: // Modo WARNING
                        MessageBox.Show(message, "GISRevitPlugin", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    case 3: // Modo ERROR
                        MessageBox.Show(message, "GISRevitPlugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }
        }
    }
}
