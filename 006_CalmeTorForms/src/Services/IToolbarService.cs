/*
 * Contract for adding toolbar buttons or menus to a page; the default menu takes flags, all true
 * by default, to leave out individual entries.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace CalmeTor.Forms.Services
{
    public interface IToolbarService
    {
        void AddButton(Page page, ToolbarItem item);

        void AddMenu(Page page, IEnumerable<MenuItem> items);

        void AddDefaultMenu(Page page, bool showTelephoneConsultation = true, bool showSettings = true, bool showApp = true, bool showLogout = true, bool showQrCodeCreate = true, bool showVollVersion = true, bool showSendGarlelixData = true);
    }
}
