using Microsoft.Win32;

namespace MELLATRA.Tools
{
    /// <summary>
    /// Gère les paramètres utilisateur persistés de l'application
    /// </summary>
    public class ES0003Registry
    {
        /// <summary>
        /// Un paramètre est modifié mais n'a pas été
        /// persisté
        /// </summary>
        public static bool Dirty
        {
            get; set;
        }

        /// <summary>
        /// Lit les valeurs persistées
        /// </summary>
        public static void Load()
        {
            Properties.SettingsES0003.Default.Reload();
        }

        /// <summary>
        /// Sauve les paramètres en mémoire
        /// </summary>
        public static void Save()
        {
            Properties.SettingsES0003.Default.Save();
            Dirty = false;
        }

        /// <summary>
        /// Remet les paramètres à leur valeur par défaut
        /// </summary>
        public static void Reset()
        {
            Properties.SettingsES0003.Default.Reset();
            Dirty = false;
        }
    }
}
