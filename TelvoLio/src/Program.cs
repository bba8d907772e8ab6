using System;
using System.Reflection;

namespace TelvoLio
{
    internal class Program
    {
        #region Главный метод
        /// <summary>
        /// Главный метод.
        /// </summary>
        /// <param name="args">
        /// Параметры командной строки. Параметров должно быть один либо два.
        /// </param>
        /// <remarks>
        /// В параметрах указывается этап установки:
        /// 0 - установка, 1 - удаление. После этапа указывается 1, если надо запустить создание ActiveSetup-файла. 
        /// </remarks>
        private static void Main(string[] args)
        {
            //Предотвращается запуск без параметров
            if (args.Length < 1 || args.Length > 2)
            {
                // A wrong argument count exits silently with exit code 0, so callers cannot tell
                // nothing was installed.
                return;
            }

            //Параметры обрабатываются
            int setupStage;
            if (!Int32.TryParse(args[0], out setupStage))
            {
                // A non-integer stage also exits silently without installing.
                return;
            }

            bool setUpActiveSetup = false;
            if (args.Length > 1)
            {
                // Only the exact string "1" enables the per-user setup entry; any other second
                // argument is silently ignored.
                if (args[1] == "1")
                {
                    setUpActiveSetup = true;
                }
            }

            //Путь к запускаемой сборке определяется
            string pathtoassembly = null;
            // Without the flag the path stays null and is passed on as null.
            if (setUpActiveSetup)
            {
                pathtoassembly = Assembly.GetExecutingAssembly().Location;
            }

            //Выполняется установка
            TELNELIX.ExtensionBase.SetUpAssemblyResolution();
            TELNELIX.Deployment.DeploymentHelper.TryToSetUpForCurrentUserAndTryToSetUpActiveSetup(setupStage, pathtoassembly);
        }
        #endregion //Главный метод
    }
}
