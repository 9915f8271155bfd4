/*
 * Shows challenges as a horizontal row of fixed-size cards inside a container that grows to fit
 * them. Cards are reused by child index, new ones are added for extra challenges and surplus ones
 * are destroyed across frames. The waiting indicator is moved onto the card that matches a
 * challenge id.
 */
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewMobile : ChallengesViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            var layout = AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 40;
            // Children keep their own sizes; the size fitter below then sizes this row to its
            // preferred size.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;
            var sizeFitter = AddComponent<ContentSizeFitter>();
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>();
            waitingIndicator.SetAsLastSibling();
        }
        public override void SetWaitingIndicator(bool waiting, int challengeId)
        {
            ChallengeView view = GetChallengeView(challengeId);
            // Unknown ids do nothing and leave the indicator where it was.
            if (view == null) {
                return;
            }
            waitingIndicator.SetTarget(view);
            if (waiting) {
                waitingIndicator.Show();
            } else {
                waitingIndicator.Hide();
            }
        }
        private ChallengeView GetChallengeView(int challengeId)
        {
            for (var i = 0; i < transform.childCount; ++i) {
                Transform childTransform = transform.GetChild(i);
                var view = childTransform.GetComponent<ChallengeView>();
                // The null-conditional skips children that have no ChallengeView.
                if (view?.ChallengeId == challengeId) {
                    return view;
                }
            }
            return null;
        }
        public override void UpdateView(IEnumerable<ChallengeData> challenges)
        {
            var list = new List<ChallengeData>(challenges);
            
            for (var i = 0; i < list.Count; ++i) {
                ChallengeData challenge = list[i];
                // Reuses the card at the same child index; new cards get the register callback
                // only when created.
                if (i < transform.childCount) {
                    Transform childTransform = transform.GetChild(i);
                    var cellView = childTransform.GetComponent<ChallengeView>();
                    cellView.UpdateView(challenge);
                } else {
                    var cellView = UIRect.Create<ChallengeView>(transform);
                    cellView.Size = new Vector2(447, 249);
                    cellView.SetCornerRadius(16);
                    cellView.UpdateView(challenge);
                    cellView.RegisterButtonClicked = Controller.RegisterToChallenge;
                }
            }
            // Runs after the loop, so only the surplus cards beyond list.Count are removed.
            StartCoroutine(RemoveViews(list.Count));
            NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }
        private IEnumerator RemoveViews(int challengeCount)
        {
            // Destroy takes effect at the end of the frame, so the child count falls only after
            // the yield; each frame removes one card, e.g. 5 cards and 3 challenges take two
            // frames.
            while (transform.childCount > challengeCount) {
                Object.Destroy(transform.GetChild(transform.childCount - 1).gameObject);
                yield return null;
            }
        }
    }
}
