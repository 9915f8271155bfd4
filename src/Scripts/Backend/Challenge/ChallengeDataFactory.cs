/*
 * Maps challenge JSON objects to ChallengeData. Absent numbers and flags become 0 or false, and
 * dates go through a UTC conversion.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge
{
    internal static class ChallengeDataFactory
    {
        /// <summary>
        /// Takes the raw array from the challenge list response.
        /// </summary>
        public static List<ChallengeData> ParseChallenges(IList<object> jsonArray)
        {
            return JsonConvertor.ParseList(jsonArray, ParseChallenge);
        }

        public static ChallengeData ParseChallenge(IDictionary<string, object> json)
        {
            return new ChallengeData
            {
                Id = JsonConvertor.GetInt(json, "id", 0),
                IsCompleted = JsonConvertor.GetBool(json, "iscompleted", false),
                IsSigned = JsonConvertor.GetBool(json, "issigned", false),
                
                DateFrom = JsonConvertor.GetDateTimeUtc(json, "datefrom"),
                DateTo = JsonConvertor.GetDateTimeUtc(json, "dateto"),
                
                Title = JsonConvertor.GetString(json, "title"),
                LogoUrl = JsonConvertor.GetString(json, "logo"),
                Descshort = JsonConvertor.GetString(json, "descshort"),
                
                Status = ParseStatus(JsonConvertor.GetString(json, "status")),
                
                RacersCount = JsonConvertor.GetInt(json, "racerscount", 0)
            };
        }
        
        private static ChallengeStatus ParseStatus(string strStatus)
        {
            // Matching is exact and case-sensitive. For example, "Finished" or null falls to the
            // default and yields Planned, and such a challenge is then kept by ChallengeManager's
            // finished-and-not-completed filter.
            switch (strStatus)
            {
                case "planned": 
                    return ChallengeStatus.Planned;    
                case "actual": 
                    return ChallengeStatus.Actual;
                case "finished": 
                    return ChallengeStatus.Finished;
                default:
                    return ChallengeStatus.Planned;
            }
        }
    }
}
