// Stand-in for the DNN Platform's portal, tab, user and module entities and the module base class.
using System;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }
        public string TabName { get; set; }
    }
}

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; } = -1;
        public bool IsSuperUser { get; set; }
        public string[] Roles { get; set; } = new string[0];

        /// <summary>
        /// This stub checks only the Roles array, while DNN's UserInfo.IsInRole also answers true
        /// for a superuser.
        /// </summary>
        public bool IsInRole(string role) => Array.IndexOf(Roles, role) >= 0;
    }
}

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public int PortalId { get; set; }
        public string AdministratorRoleName { get; set; }
        public string DefaultLanguage { get; set; }
        public string CultureCode { get; set; }
        public TabInfo ActiveTab { get; set; }
        public int HomeTabId { get; set; }
    }
}

namespace DotNetNuke.Entities.Modules
{
    public enum VisibilityState { Maximized, Minimized, None }

    public class ModuleInfo
    {
        public int PortalID { get; set; }
        public int TabID { get; set; }
        public int ModuleID { get; set; }
        public VisibilityState Visibility { get; set; }
    }

    // The host page sets the module, portal, user and container before it adds the control to the page.
    public class PortalModuleBase : UserControl
    {
        public ModuleInfo ModuleConfiguration { get; set; }
        public PortalSettings PortalSettings { get; set; }
        public UserInfo UserInfo { get; set; }
        public bool IsEditable { get; set; }
        public Control ContainerControl { get; set; }

        public int PortalId => ModuleConfiguration.PortalID;
        public int TabId => ModuleConfiguration.TabID;
        public int ModuleId => ModuleConfiguration.ModuleID;
        public int UserId => UserInfo.UserID;
        public string ControlPath => TemplateSourceDirectory + "/";
        public string LocalResourceFile => ControlPath + "App_LocalResources/" + System.IO.Path.GetFileName(AppRelativeVirtualPath) + ".resx";
    }
}
