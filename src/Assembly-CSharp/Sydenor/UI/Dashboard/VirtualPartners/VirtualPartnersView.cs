/*
 * Dashboard card that summarises the riders on a route. It shows a heading, the counts of virtual
 * partners and live racers with an icon each, an edit button and a rider model view. Awake
 * attaches VirtualPartnersViewController, which feeds the user's appearance to the model.
 * Initialize builds the children and LayoutChildren places them. The owner sets the counts through
 * SetRidersCounts and handles edits through ButtonClickAction.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;
using Sydenor.Utils;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersView : UIView
    {
        private const string VirtualPartnersIconPath = "Images/Icons/icon-virtual";
        private const string LiveRacersIconPath = "Images/Icons/icon-racer";

        private const string ModelsPathFormat = "Models/Biker/{0}";

        private UILabel ridersOnRouteLabel;
        private UIImageLabel virtualPartnersLabel;
        private UIImageLabel liveRacersLabel;

        private VirtualPartnersModelView riderModelView;

        public UIButton EditButton { get; private set; }

        public Action ButtonClickAction { get; set; }

        private bool pedalingMode;
        private float modeElapsedTime;

        protected override void Awake()
        {
            base.Awake();

            AddComponent<VirtualPartnersViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            ridersOnRouteLabel = LabelFactory.Create(transform, 25);
            ridersOnRouteLabel.Size = new Vector2(255, 31);
            ridersOnRouteLabel.Alignment = TextAnchor.MiddleLeft;
            ridersOnRouteLabel.Color = Colors.White;

            virtualPartnersLabel = ImageLabelFactory.Create(transform, 19);
            virtualPartnersLabel.Size = new Vector2(255, 25);
            virtualPartnersLabel.Label.Color = Colors.LightGray;
            virtualPartnersLabel.Label.Size = new Vector2(228, 25);
            virtualPartnersLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            virtualPartnersLabel.Image.Sprite = Resources.Load<Sprite>(VirtualPartnersIconPath);
            // Icons are drawn at half their native size, so a 48 by 48 sprite appears at 24 by 24.
            virtualPartnersLabel.Image.Size = virtualPartnersLabel.Image.NativeSize / 2;
            virtualPartnersLabel.Image.Color = Colors.LightGray;

            liveRacersLabel = ImageLabelFactory.Create(transform, 19);
            liveRacersLabel.Label.Color = Colors.LightGray;
            liveRacersLabel.Image.Sprite = Resources.Load<Sprite>(LiveRacersIconPath);
            liveRacersLabel.Image.Size = liveRacersLabel.Image.NativeSize / 2;
            liveRacersLabel.Image.Color = Colors.LightGray;
            liveRacersLabel.Label.TextComponent.alignment = TextAnchor.MiddleLeft;
            liveRacersLabel.Size = new Vector2(255, 31);
            liveRacersLabel.Label.Size = new Vector2(228, 25);

            EditButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("editButton"));
            // The null-conditional call means clicks do nothing while ButtonClickAction is unset.
            EditButton.OnClick.AddListener(() => ButtonClickAction?.Invoke());

            riderModelView = UIRect.Create<VirtualPartnersModelView>(transform);
        }

        /// <summary>
        /// Sets every appearance value in one call, while the Set methods below each change a
        /// single value.
        /// </summary>
        public void InitModel(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId)
        {
            riderModelView.Initialize(gender, skinColor, jerseyColor, jerseyId);
        }

        public void SetGender(UserGender gender)
        {
            riderModelView.SetGender(gender);
        }

        public void SetJerseyColor(Color color)
        {
            riderModelView.SetJerseyColor(color);
        }

        public void SetSkinColor(Color color)
        {
            riderModelView.SetSkinColor(color);
        }

        public void SetJerseyId(int jerseyId)
        {
            riderModelView.SetJersey(jerseyId);
        }

        /// <summary>
        /// Each count is inserted into a localized template with string.Format, so each template
        /// needs a {0} placeholder to show the number.
        /// </summary>
        public void SetRidersCounts(int virtualPartners, int liveRacers)
        {
            ridersOnRouteLabel.Text = "Me &";
            virtualPartnersLabel.Text = string.Format(I18n.Dashboard.Get("virtualPartnersVirtualPartners"), virtualPartners);
            liveRacersLabel.Text = string.Format(I18n.Dashboard.Get("virtualPartnersLiveRacers"), liveRacers);
        }

        private void SetPedalingMode(bool pedaling)
        {
        }

        protected override void Update()
        {
            base.Update();

            if (modeElapsedTime > 15)
            {
                SetPedalingMode(!pedalingMode);
            }

            modeElapsedTime += Time.deltaTime;
        }

        /// <summary>
        /// The model view is deactivated and reactivated together with the card. The null checks
        /// cover calls made before Initialize has created the model view.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            if (riderModelView != null)
            {
                riderModelView.Active = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (riderModelView != null)
            {
                riderModelView.Active = true;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The three text rows share one horizontal offset and step downward through increasing
            // vertical offsets.
            ridersOnRouteLabel.Layout(0, 0, 0, 0, 167, 40);
            virtualPartnersLabel.Layout(0, 0, 0, 0, 167, 76);
            liveRacersLabel.Layout(0, 0, 0, 0, 167, 104);
            EditButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
        }
    }
}
