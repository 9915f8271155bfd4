/*
 * Built-in config text read by AppConfig.Load. Release is parsed first, then Debug, whose empty
 * text adds no keys.
 */
namespace Sydenor.Backend.Settings
{
    class AppConfigIni
    {
        public const string Release =
            @"
DataDir = data
ApiUrl = https://api.trainer.example
MyWeb = https://my.trainer.example
CdnUrl = https://cdn.trainer.example
AvatarCdnUrl = https://cdn.example
CheckSubscription = false
UpdaterUrlDesktop = https://cdn.trainer.example/update/app_ar_desktop_update.txt
UpdaterUrlMac = https://cdn.trainer.example/update/app_ar_mac_update.txt
NtpServer = time.google.com
";

        public const string Debug = @"";
    }
}
