/*
 * Opens help links through the shell: a mail link built from the help.mailto setting, forum and
 * service-desk addresses from appSettings, and the news address from NewsHelper.
 */
using System.Configuration;
using System.Diagnostics;

namespace meo.Forms
{
    /// <summary>
    /// Пункты меню помощи: адреса берутся из appSettings.
    /// </summary>
    class HelpHelper
    {
        public static void MailTo()
        {
            Process.Start("mailto:" + ConfigurationManager.AppSettings["help.mailto"]);
        }

        public static void Forum()
        {
            Process.Start(ConfigurationManager.AppSettings["help.forum_url"]);
        }

        public static void ServiceDesk()
        {
            Process.Start(ConfigurationManager.AppSettings["help.servicedesk_url"]);
        }

        public static void OpenNews()
        {
            Process.Start(NewsHelper.GetMeoMarketBaseUrl());
        }
    }
}
