/*
 * Fills a racer list view with online race rider data. Awake reads the user's power unit setting
 * and finds the view, Start gives the view a data source built with that unit, and SetItems then
 * replaces the rows in place, so SetItems needs Start to have run first.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class RacersListViewController : ViewController
    {
        public const int PageSize = 10;

        private RacersListView view;

        public PowerUnit PowerUnit { get; private set; }

        /// <summary>
        /// Reads or swaps the list inside the view's data source; the cast relies on the
        /// RacersDataSource assigned in Start.
        /// </summary>
        public List<OnlineRaceRiderData> Data
        {
            get => ((RacersDataSource)view.DataSource).Data; 
            set => ((RacersDataSource)view.DataSource).Data = value;
        }

        protected override void Awake()
        {
            base.Awake();
            PowerUnit = IoC.Get<IUserManager>().GetSettings().PowerUnit;
            view = GetComponent<RacersListView>();
        }

        // Set component to its initial state
        protected override void Start()
        {
            base.Start();
            // PowerUnit was already set in Awake, which runs before Start.
            RacersDataSource dataSource = new RacersDataSource(PowerUnit);
            view.DataSource = dataSource;
        }

        public void SetItems(IEnumerable<OnlineRaceRiderData> racers)
        {
            // Refills the existing list in place, so the data source keeps the same list object.
            Data.Clear();
            Data.AddRange(racers);
            view.ReloadData();
            // Asks the view to reselect its last item after this reload.
            view.NeedReselectLastItem = true;
        }
    }
} 
