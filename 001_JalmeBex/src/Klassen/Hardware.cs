/*
 * Adds a back toolbar item to the given page when the platform device service says one is needed.
 * Tapping the item pops the current page of the application's main navigation stack.
 */
using System;
using Xamarin.Forms;
using JalmeBex.Services;

namespace JalmeBex.Klassen
{
    public class Hardware
    {
        public bool SetToolbarBackIconIfNeeded(Page AufgerufenVon)
        {
            var device = DependencyService.Get<IHarwareDevice>();

            if (device.ToolbarBackIcon() == true)
            {
                var toolbarItem = new ToolbarItem("zurück", "ja.png", () =>
                 {
                     try
                     {
                         // The pop is not awaited, so the tap handler returns at once.
                         _ = Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                     }
                     catch (Exception)
                     {
                     }
                 }, ToolbarItemOrder.Default, 0);
                AufgerufenVon.ToolbarItems.Add(toolbarItem);
            return true;

            }

            return true;
        }
    }
}
