/*
 * Tags crash reports with the current screen's name. The name is stored and sent when set, and
 * sent again each time the screen appears, so the tag follows navigation back to it.
 */
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Sydenor.UI.Common.Screens {
    public class BaseScreenController : ScreenController {
        public string CrashHandlerScreenName { get; private set; }

        public override void OnAppear(bool pushed) {
            base.OnAppear(pushed);
            CrashReportHandler.SetUserMetadata("screen", CrashHandlerScreenName);
        }

        protected virtual void SetCrashHandlerScreenName(string screenName) {
            CrashHandlerScreenName = screenName;
            CrashReportHandler.SetUserMetadata("screen", screenName);
        }
    }
}
