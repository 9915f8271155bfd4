/*
 * Serializable challenge record that ChallengeDao saves and loads as JSON; Id comes from
 * RefreshableData and Status is parsed from text.
 */
using System;
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Challenge
{
    [Serializable]
    public class ChallengeData : RefreshableData
    {
        public DateTime DateFrom;
        public DateTime DateTo;

        public string Title;
        public string Descshort;
        public string LogoUrl;
        public int RacersCount;
        
        public bool IsCompleted;
        public bool IsSigned;
        public ChallengeStatus Status;
    }
}
