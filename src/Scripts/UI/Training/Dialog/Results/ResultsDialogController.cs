/*
 * Prepares data for its ResultsDialog: it copies the given results, adds the user's result if it
 * is missing, keeps the five fastest by Time and passes them to the view with the user's jersey
 * colour.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialogController : ViewController
    {
        private ResultsDialog view;
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();
            
            view = GetComponent<ResultsDialog>();
            userManager = IoC.Get<IUserManager>();
        }

        public void SetResults(List<UserSplitResultData> allResults, UserSplitResultData userResult)
        {
            // Working on a copy leaves the caller's list unchanged when the user result is added.
            List<UserSplitResultData> results = new List<UserSplitResultData>(allResults);
            if (!results.Contains(userResult))
                results.Add(userResult);
            
            // The user can fall outside the top five here but is still shown in the dialog's own
            // user row.
            results = results.OrderBy(r => r.Time).Take(5).ToList();

            Color userColor = ColorUtils.FromHex(userManager.GetUser().JerseyColor);
            view.SetResults(results, userResult, userColor);
        }
    }
}
