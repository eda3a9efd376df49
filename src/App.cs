using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using Autodesk.Revit.UI;
using System.Windows.Media.Imaging;

namespace GISRevitPlugin
{
    class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            // Nombre de la pestaña
            string tabName = "Herramientas GIS";

            // CreateRibbonTab throws this exception when a tab with that name already exists.
            // Ignoring it lets a second load, or another add-in using the same name, reuse the tab
            // instead of aborting startup.
            try
            {
                // Intentar crear la pestaña personalizada
                application.CreateRibbonTab(tabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Si la pestaña ya existe, no hacemos nada
            }

            // Crear el panel dentro de la pestaña
            RibbonPanel panel = application.CreateRibbonPanel(tabName, "Herramientas");

            // Obtener la ruta del ensamblado actual
            string assemblyPath = Assembly.GetExecutingAssembly().Location;

            // Crear el botón para importar shapefiles
            PushButtonData buttonDataSHP = new PushButtonData("ImportarShapefile", "Importar\nShapefile", assemblyPath, "GISRevitPlugin.CommandSHP");
            PushButton buttonSHP = panel.AddItem(buttonDataSHP) as PushButton;
            buttonSHP.ToolTip = "Importa un archivo .shp y crea geometrías en Revit";
            buttonSHP.LargeImage = LoadImageFromResources(Properties.Resources.SHP32);
            buttonSHP.Image = LoadImageFromResources(Properties.Resources.SHP16);

            // Crear el botón para leer archivos PRJ
            PushButtonData buttonDataPRJ = new PushButtonData("LeerPRJdelShapefile", "Leer\nProyección", assemblyPath, "GISRevitPlugin.CommandPRJ");
            PushButton buttonPRJ = panel.AddItem(buttonDataPRJ) as PushButton;
            buttonPRJ.ToolTip = "Lee la información de proyección del Shapefile";
            buttonPRJ.LargeImage = LoadImageFromResources(Properties.Resources.PRJ32);
            buttonPRJ.Image = LoadImageFromResources(Properties.Resources.PRJ16);

            return Result.Succeeded;
        }

        /// <summary>
        /// The ribbon takes a WPF ImageSource, so the GDI+ resource bitmap is re-encoded as PNG in
        /// memory and decoded into a BitmapImage.
        /// </summary>
        private BitmapSource LoadImageFromResources(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end. Without rewinding, the decoder would find no
                // data.
                memory.Position = 0; // Restablecer la posición del flujo

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the MemoryStream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            // No se necesita un cierre explícito
            return Result.Succeeded;
        }
    }
}
