/*
 * Public profile fields of an audiologist, used as the Public part of FirebaseAudiologist;
 * properties without JsonProperty keep their C# names in Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    [Serializable]
    public class FirebaseAudiologistPublicData : ICloudAudiologistPublicData
    {
        public string FullName { get; set; }
        public string AutoResponseMessage { get; set; }
        public string OrganizationID { get; set; }
        public string EmailNotificationLanguage { get; set; }
        public bool EmailNotifications { get; set; }

        /// <summary>
        /// Only OrganizationType has an explicit JSON name, the camel-case organizationType.
        /// </summary>
        [JsonProperty("organizationType")]
        public string OrganizationType { get; set; }
    }
}
