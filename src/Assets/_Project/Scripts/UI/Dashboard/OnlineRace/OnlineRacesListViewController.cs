/*
 * Drives the online races list by editing the list held in the view's OnlineRacesDataSource and
 * reloading the view after every change. The view's DataSource must be of that type, or every Data
 * access throws.
 */
using System.Collections.Generic;
using System;
using Sydenor.Backend.OnlineRace;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesListViewController : ViewController
    {
        private OnlineRacesListView view;
        public List<OnlineRaceData> Data
        {
            get => ((OnlineRacesDataSource) view.DataSource).Data;
            set
            {
                ((OnlineRacesDataSource) view.DataSource).Data = value;
                view.ReloadData();
            }
        }

        public Action<OnlineRaceData> OnlineRaceSelectionChanged { get; set; }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<OnlineRacesListView>();
            // The second argument serves as the row index into Data. Reloading after the callback
            // rebuilds the rows, so colors that depend on the selection are redrawn.
            view.OnItemSelected.AddListener((h, r) =>
            {
                OnlineRaceData raceData = Data[r];
                OnlineRaceSelectionChanged?.Invoke(raceData);
                view.ReloadData();
            });
        }

        public void AddItem(OnlineRaceData onlineRace)
        {
            Data.Add(onlineRace);
            view.ReloadData();
        }
        
        public void RemoveItem(OnlineRaceData onlineRace)
        {
            // Removes the first equal entry, and the view reloads even when nothing was removed.
            Data.Remove(onlineRace);
            view.ReloadData();
        }

        public void AddItems(IEnumerable<OnlineRaceData> onlineRaces)
        {
            Data.AddRange(onlineRaces);
            view.ReloadData();
        }
    }
}
