/*
 * Fills the challenge view from the IoC-provided challenge manager and handles registering to a
 * challenge. Start finds the sibling ChallengesViewBase and fills it once. A
 * ChallengesRefreshedMessage only raises a flag, and the next Update rebuilds the list inside the
 * frame loop. RegisterToChallenge wraps the register and reload calls in the view's waiting
 * indicator and reports API errors as flash messages.
 */
using System;
using System.Linq;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Api;
using Sydenor.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewController :
        ViewController,
        Caliburn.Micro.IHandle<ChallengesRefreshedMessage>
    {
        private static readonly TimeSpan UpcomingChallengeDisplayLimit = TimeSpan.FromDays(30);

        private IChallengeManager challengeManager;
        private ChallengesViewBase view;
        /// <summary>
        /// Set by the refresh message handler and cleared by Update once the list has been rebuilt.
        /// </summary>
        private bool challengesRefreshed;

        protected override void Awake()
        {
            base.Awake();
            SubscribeEvents();
            challengeManager = Caliburn.Micro.IoC.Get<IChallengeManager>();
        }

        protected override void Start()
        {
            base.Start();
            view = GetComponent<ChallengesViewBase>();
            SetChallenges();
        }

        private void Update()
        {
            if(challengesRefreshed)
            {
                SetChallenges();
                challengesRefreshed = false;
            }
        }

        private void SetChallenges()
        {
            var challenges = challengeManager.GetChallenges().ToList();
            // Actual challenges are always shown, and Planned ones only when they start within 30
            // days: one starting in 10 days is listed, one starting in 40 days is not. Sorting is
            // by the Status enum value, highest first, then by end date, soonest first.
            var visibleChallenges = challenges
                .Where(c => c.Status == ChallengeStatus.Actual ||
                    (c.Status == ChallengeStatus.Planned && DateTime.Now.Add(UpcomingChallengeDisplayLimit) > c.DateFrom))
                .OrderByDescending(c => c.Status)
                .ThenBy(c => c.DateTo)
                .ToList();

            view.UpdateView(visibleChallenges);
        }

        public async void RegisterToChallenge(int challengeId)
        {
            try
            {
                view.SetWaitingIndicator(true, challengeId);
                await challengeManager.Register(challengeId);
                // Challenges are fetched again after registering. IsDestroyed is checked because
                // the controller may be gone once the awaits finish.
                await challengeManager.GetFreshChallengesAsync();
                if(IsDestroyed)
                {
                    return;
                }
            }
            catch(ApiNetworkException e)
            {
                // Network failures are matched before other API errors and get the connection
                // message, with the exception text appended in brackets.
                var message = I18n.General.Get("internetConnectionError") + $" ({e.Message})";
                var flash = Factories.FlashMessageFactory.CreateError(message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6);
                flash.Show();
            }
            catch(ApiException e)
            {
                var message = I18n.General.Get("oopsTryAgainError") + $" ({e.Message})";
                var flash = Factories.FlashMessageFactory.CreateError(message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6);
                flash.Show();
            }
            finally
            {
                // Runs after success and after either caught error, so the indicator for this
                // challenge is switched off.
                view.SetWaitingIndicator(false, challengeId);
            }
        }

        void Caliburn.Micro.IHandle<ChallengesRefreshedMessage>.Handle(ChallengesRefreshedMessage message)
        {
            challengesRefreshed = true;
        }
    }
}
