/*
 * Abstract base for a challenge list view: Awake attaches a ChallengesViewController to the same
 * object, which then looks this view up and drives it through UpdateView and SetWaitingIndicator.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.UI.Common;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Challenge
{
    public abstract class ChallengesViewBase : UIView
    {
        protected UIWaitingIndicatorView waitingIndicator;

        protected ChallengesViewController Controller { get; private set; }
        public abstract void UpdateView(IEnumerable<ChallengeData> challenges);
        public abstract void SetWaitingIndicator(bool waiting, int challengeId);

        public System.Action DataChanged;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<ChallengesViewController>();
        }
    }
}
