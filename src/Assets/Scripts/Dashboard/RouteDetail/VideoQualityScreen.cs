/*
 * Lets the user pick which video quality to download for a route. SetRouteInfo builds one button
 * per usable video in a centred horizontal row, then rebuilds keyboard navigation across the
 * title's close button and the buttons. A click hands the chosen video to VideoQualityChosen and
 * closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class VideoQualityScreen : ScreenWithBackground
    {

        /// <summary>
        /// Read only when a button is clicked, so it can be set before or after SetRouteInfo.
        /// </summary>
        public Action<RouteVideoData> VideoQualityChosen;

        private TitleViewBase title;
        private UINavigation navigation;
        private List<VideoQualityButtonView> buttonList;
        private RouteInfoData routeInfo;
        private UIRect rowContainer;
        private HorizontalLayoutGroup row;


        /// <summary>
        /// Maps a video's quality value to its abbreviation and font size. Qualities not listed get
        /// an empty abbreviation and size 30.
        /// </summary>
        public IReadOnlyDictionary<int, (string, int)> Quality =
            new Dictionary<int, (string, int)>()
            {
                {540, ("SD", 30)},
                {720, ("HD", 30)},
                {1080, ("FullHD", 25)},
                {1440, ("2K", 30)}
            };

        public VideoQualityScreen()
        {
            // Created here so the list exists when Initialize first calls SetupNavigation.
            buttonList = new List<VideoQualityButtonView>();
        }
        
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string icon2k = "icon-2k";

        protected override void Initialize()
        {
            base.Initialize();

            title = UIRect.Create<TitleViewDesktop>(transform);
            title.CloseButtonAction = Close;
            title.SetTitle(I18n.Dashboard.Get("videoQualityScreenTitle"));
            CloseOnEscape = true;

            rowContainer = UIRect.Create<UIRect>(transform);
            row = rowContainer.AddComponent<HorizontalLayoutGroup>();
            // With child control and expansion off, each button keeps its own fixed size. Buttons
            // sit 60 apart, centred in a container as large as the screen.
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 60;
            row.childAlignment = TextAnchor.MiddleCenter;
            
            navigation = this.AddComponent<UINavigation>();
            SetupNavigation();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            title.Layout(.5f, 0f, .5f, 0, 0f, 0f, 0, 0);
            rowContainer.Width = Width;
            rowContainer.Height = Height;
        }

        public void SetRouteInfo(RouteInfoData routeInfo)
        {   
            this.routeInfo = routeInfo;
            // Sorting by quality, with oFlow videos ahead of plain ones of the same quality, lets
            // the loop drop the plain twin. Example: 720 oFlow, 720 plain and 1080 plain give
            // buttons for 720 oFlow and 1080 only.
            var videoList = routeInfo.Videos
                .OrderBy(x => x.Quality)
                .ThenByDescending(x => x.IsOFlow)
                .ToList();

            var oFlowQuality = 0;
            foreach (var video in videoList)
            {
                if (video.IsOFlow)
                    oFlowQuality = video.Quality;
                else if (oFlowQuality == video.Quality)
                {
                    oFlowQuality = 0;
                    continue;
                }
                
                var buttonView = UIRect.Create<VideoQualityButtonView>(row.transform);
                buttonView.Button.name = "VideoQualityButton" + buttonList.Count;
                buttonView.SetButtonLabel(ConvertSize(video.Size));
                var name = "";
                var fontSize = 30;
                if (Quality.ContainsKey(video.Quality))
                {
                    name = Quality[video.Quality].Item1;
                    fontSize = Quality[video.Quality].Item2;
                }
                buttonView.Abbreviation = name;
                buttonView.AbbreviationFontSize = fontSize;
                buttonView.SetQuality(video.Quality + "p");
                buttonView.ButtonClickAction = () =>
                {
                    // A foreach gives each pass its own video variable, so every button reports
                    // its own video.
                    VideoQualityChosen?.Invoke(video);
                    Close();
                };
                buttonList.Add(buttonView);
            }
            // Rebuilt now that the buttons exist. The call in Initialize only linked the close
            // button.
            SetupNavigation();
        }
        
        private string ConvertSize(double bytes)
        {
            // Strictly more than one billion bytes shows gigabytes to one decimal. Exactly one
            // billion and below shows whole megabytes.
            if (bytes > 1000000000)
            {
                return Math.Round(UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte), 1) + " GB";
            }
            else
            {
                return Math.Round(UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte), 0) + " MB";
            }
        }
        
        private void SetupNavigation()
        {
            // Clearing first lets this run more than once without duplicate responders.
            navigation.Clear();
            var responderBackTitle = navigation.Add(title.CloseButton.ButtonComponent);
            
            var responderBack = responderBackTitle;
			
            foreach (var mode in buttonList)
            {
                var responder = navigation.Add(mode.Button.ButtonComponent);
				
                // Each button links back to the previous responder and to the close button, and
                // the previous responder gets a forward link to it. This makes a chain from the
                // close button through the buttons.
                responder.Set(responderBack, responderBackTitle, null, responderBackTitle);
				
                responderBack.Set(null, null, responder, null);
                responderBack = responder;
            }
			
            if (buttonList.Count > 0)
            {
                // Closes the chain into a loop: the last button links forward to the close button,
                // and the close button links to the last button. With no buttons, the close button
                // stays the default.
                responderBack.Set(null, null, responderBackTitle, null);
                responderBackTitle.Set(responderBack, responderBack, null, responderBack);
            }
			
            // Focus starts on the last button added, which has the highest quality.
            navigation.Default = responderBack;
            navigation.UpdateTopology();
        }
    }
}
