/*
 * Shows a titled, ranked list of split results with the current user's own row at the bottom.
 * ResultsDialogController, attached in Awake, prepares the list and calls SetResults. SetResults
 * reuses or creates ResultView rows inside a VerticalLayoutGroup container, trims leftover rows,
 * fills the user row and flags a relayout. LayoutChildren then sizes the container from its child
 * count and sets the dialog height to fit the title, the rows and the user row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialog : BaseDialog
    {
        public ResultsDialogController Controller { get; private set; }
        
        private const int DialogWidth = 368;
        private const int DialogHeight = 80;

        private List<ResultView> resultViews = new List<ResultView>();

        private UIView titleView;
        private UILabel titleLabel;

        private UIRect resultsView;

        private ResultView userResultView;

        protected override void Awake()
        {
            base.Awake();
            
            Controller = this.AddComponent<ResultsDialogController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black25;

            titleView = UIRect.Create<UIView>(transform);
            titleView.Size = new Vector2(DialogWidth, 35);
            titleView.BackgroundColor = Colors.Black;

            titleLabel = LabelFactory.Create(titleView.transform, 16, Fonts.WorkSansBlack);
            titleLabel.Size = new Vector2(DialogWidth, 35);
            titleLabel.Color = Colors.White;
            titleLabel.Text = "Route results";
            
            resultsView = UIRect.Create<UIRect>(transform);
            resultsView.Width = DialogWidth;
            resultsView.AddComponent<VerticalLayoutGroup>();

            userResultView = UIRect.Create<ResultView>(transform);


            MaskChildren = true;
        }
        
        protected override UIButton CreateMainButton(Transform parent)
        {
            // Returning null leaves this dialog with no main button.
            return null;
        }
        
        protected override Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }

        public void SetResults(List<UserSplitResultData> results, UserSplitResultData userResult, Color userColor)
        {
            // Gaps are measured from the first entry, so results must be non-empty and sorted
            // fastest first, as the controller supplies them; times of 60, 62 and 65 s give gaps
            // of 0, 2 and 5 s.
            double winnerTime = results[0].Time.TotalSeconds;
            for (int i = 0; i < results.Count; i++)
            {
                ResultView resultView;
                if (i < resultViews.Count)
                {
                    resultView = resultViews[i];
                }
                else
                {
                    resultView = UIRect.Create<ResultView>(resultsView.transform);
                    resultViews.Add(resultView);
                }
                
                bool isUser = results[i] == userResult;
                // Row numbers come from list order (i + 1), while the bottom user row uses
                // userResult.Position. Rows alternate Black25 and Black50, and avatars of riders
                // other than the user cycle through Colors.RiderColors.
                resultView.Set(i % 2 == 0 ? Colors.Black25 : Colors.Black50, i + 1, isUser ? userColor : Colors.RiderColors[i % Colors.RiderColors.Length], 
                    results[i].UserAvatarUrl, results[i].UserName, results[i].Time.TotalSeconds, results[i].Time.TotalSeconds - winnerTime);
            }

            // Rows left over from a longer earlier list are destroyed from the end.
            while (resultViews.Count > results.Count)
            {
                int i = resultViews.Count - 1;
                Destroy(resultViews[i].gameObject);
                resultViews.RemoveAt(i);
            }
            
            userResultView.Set(Colors.Blue, userResult.Position, userColor, userResult.UserAvatarUrl, userResult.UserName, 
                userResult.Time.TotalSeconds, userResult.Time.TotalSeconds - winnerTime);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // 44 is the ResultView row height; with 5 rows the dialog is 35 + 220 + 44 = 299 tall.
            resultsView.Height = resultsView.transform.childCount * 44;
            Height = titleView.Height + resultsView.Height + userResultView.Height;

            titleView.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
            titleLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            resultsView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.Height, 0, 0);
            userResultView.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 0);
        }
    }
}
