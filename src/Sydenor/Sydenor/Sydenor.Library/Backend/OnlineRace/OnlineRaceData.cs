using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.OnlineRace
{
    // Data about online race
    public class OnlineRaceData
    {
        public int Id;
        public string Name; // Name of the race
        public OnlineRaceStatus Status;
        public int RouteId;
        public string RouteProfileUrl;
        public double Distance; // Race distance, in m
        public DateTime StartTimeUtc;
        public string OwnerName;
        public string OwnerAvatarUrl;
        public int Capacity; // Max number of racers
        public bool SmartTrainersOnly;
        public bool PasswordRequired;

        // Registered user ids for fast checking if we are registered for the race
        public List<int> RacerIds;

        // Race details
        public List<OnlineRaceRiderData> Racers; // Riders in the race

        // Check if user is registered for the race
        public bool IsUserRegistered(int userId)
        {
            // This is a linear search over RacerIds. It works on list results too, because
            // RacerIds is parsed there while Racers is set only for detail.
            return this.RacerIds.Contains(userId);
        }
    }
}
