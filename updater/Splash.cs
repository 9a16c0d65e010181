/*
 * WPF window whose title and text show that an update is running.
 */
namespace Ralbenex.Winfic.Updater
{
    using System.Windows;

    public class Splash : Window
    {
        public Splash()
        {
            this.Title = "eWinfic";
            this.Content = "Mise à jour d'eWinfic en cours...";
        }
    }
}
