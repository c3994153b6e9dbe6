/*
 * Audiologist record behind ICloudAudiologist; the constructor creates an empty public-data
 * object, so Public is not null unless it is later set to null.
 */
using System;
using Newtonsoft.Json;
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    [Serializable]
    public class FirebaseAudiologist : ICloudAudiologist
    {
        /// <summary>
        /// JsonIgnore keeps the ID out of Newtonsoft.Json reads and writes, so it must be set apart
        /// from the JSON.
        /// </summary>
        [JsonIgnore]
        public string AudiologistID { get; set; }
        public bool OrganizationAdmin { get; set; }
        public bool EmailVerified { get; set; }
        public ICloudAudiologistPublicData Public { get; set; }

        public FirebaseAudiologist()
        {
            OrganizationAdmin = false;
            Public = new FirebaseAudiologistPublicData();
        }
    }
}
