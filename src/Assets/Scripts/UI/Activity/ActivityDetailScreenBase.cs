/*
 * Abstract overlay screen for showing one finished activity. Initialize builds the title, info,
 * zones, route and rating views through factory methods that each platform subclass supplies, and
 * Awake attaches the ActivityDetailController that feeds it. The public setters forward data to
 * those views. The subclass decides where import state is shown and lays out the zones and rating
 * views.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityDetailScreenBase : OverlayScreen
    {
        public ActivityDetailController Controller { get; private set; }
        
        private UICachedImageView flag;
        protected ActivityInfoViewBase activityInfo;
        protected TitleViewBase title;
        protected ActivityZonesViewBase activityZones;
        protected ActivityRouteViewBase routeView;
        protected ActivityRatingViewBase ratingView;
        
        protected abstract TitleViewBase CreateTitleView();
        protected abstract ActivityInfoViewBase CreateActivityInfoView();
        protected abstract ActivityRouteViewBase CreateRouteView();
        protected abstract ActivityZonesViewBase CreateZonesView();
        protected abstract ActivityRatingViewBase CreateRatingView();
        public abstract void SetImportState(Backend.Activity.ActivityImportState state, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction);
        
        protected override void Awake()
        {
            base.Awake();

            // The controller is attached in Awake, so it is available through Controller as soon
            // as the screen exists.
            Controller = AddComponent<ActivityDetailController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // This image view only loads the country flag for the title icon, and SetTitle
            // destroys its game object once the sprite has been handed over.
            flag = Create<UICachedImageView>();
            flag.Size = new Vector2(40, 27);
            
            // We need to create the title before the activity info, because we want to handle the buttons navigation from the title to the 
            // activity info for mobile UI
            title = CreateTitleView();
            // The title's close button closes this overlay, and CloseOnEscape below does the same
            // for the Escape key.
            title.CloseButtonAction = Close;

            activityInfo = CreateActivityInfoView();

            activityZones = CreateZonesView();

            routeView = CreateRouteView();

            ratingView = CreateRatingView();

            CloseOnEscape = true;
        }
        
        public void SetActivityInfo(DateTime startTimeUTC, double difficulty, double tss, double intensity, double averageHr, double averageCadence, 
            double averagePower, double averageSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, 
            double climb, double work)
        {
            activityInfo.Set(startTimeUTC, difficulty, tss, intensity, averageHr, averageCadence, averagePower, averageSpeed, unitSystem, totalTime, 
            movingTime, distance, maxAltitude, climb, work);
        }

        public void SetTitle(string countryCode, string activityName)
        {
            title.SetTitle(activityName);
            
            // The flag URL is built from the CDN base and the route's country code.
            flag.Url = AppConfig.CdnUrl + "/www/images/flags/" + countryCode + ".png";
            title.SetTitleIcon(flag.Sprite, flag.Size);
            Destroy(flag.gameObject);
        }

        public virtual void SetRouteDetail(int rating, double length, double averageSlope, double maxSlope, double routeRecord, bool isFavourite, 
            int videoQuality, UnitSystem unitSystem, Backend.Route.Info.RouteCertification certification, string backgroundUrl, string profileUrl, 
            Action<bool> favouriteAction)
        {
            routeView.Set(rating, length, averageSlope, maxSlope, routeRecord, isFavourite, videoQuality, unitSystem, certification, 
                backgroundUrl, profileUrl, favouriteAction);
            
            // Once route detail arrives, the rating view stops showing its waiting indicator.
            ratingView.SetWaitingIndicator(false);
        }

        public virtual void SetRatingView(Action<int> ratingChangedAction)
        {
            ratingView.Set(ratingChangedAction);
        }

        /// <summary>
        /// The heart-rate lists are optional and default to null, so callers can pass power zones
        /// alone.
        /// </summary>
        public void SetZones(List<double> powerZonesTime, List<double> powerZonesPercent, 
            List<double> hrZonesTime = null, List<double> hrZonesPercent = null)
        {
            activityZones.AddZoneValues(powerZonesTime, powerZonesPercent, hrZonesTime, hrZonesPercent);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The title spans the screen's full width. The info and route views are then offset
            // below it by the title's height.
            title.Width = Width;
            title.Layout(0.5f, 0f, 0.5f);
            
            activityInfo.Layout(0.5f, 0f, 1f, 0f, 0f, title.GetHeight(), 20f);

            routeView.Layout(0.5f, 0f, 0f, 0f, 20f, title.GetHeight());
        }
    }
}
