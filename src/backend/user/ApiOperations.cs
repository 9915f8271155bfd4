/*
 * API operations for the user profile. One reads the profile from "/user/profile" and parses it
 * into UserData. The other sends the editable profile fields to the same path with a PUT and
 * parses a long from the reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Caliburn.Micro;

using Sydenor.Backend.Api;

namespace Sydenor.Backend.User
{
    class ApiOperationGetUser : ApiOperation<UserData>
    {
        readonly string deviceId;
        readonly string deviceName;

        /// <summary>
        /// This default form takes the device id and name from the platform service registered with
        /// Caliburn.Micro's IoC container.
        /// </summary>
        public ApiOperationGetUser()
        {
            var platform = IoC.Get<Sydenor.Backend.Platform.PlatformMethods>();
            deviceId = platform.DeviceId();
            deviceName = platform.MachineName();
        }

        public ApiOperationGetUser(string deviceId, string deviceName)
        {
            this.deviceId = deviceId;
            this.deviceName = deviceName;
        }

        protected override string Uri => "/user/profile";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Sent with every profile read, together with the device details.
            p["subscriptionversion"] = "2";
            p["deviceid"] = deviceId;
            p["devicename"] = deviceName;
        }

        protected override UserData ParseResultObject(IDictionary<string, object> json)
        {
            return UserDataFactory.ParseUser(json);
        }
    }



    class ApiOperationPutUser : ApiOperation<long>
    {
        protected override HttpMethod HttpMethod => HttpMethod.Put;

        public ApiOperationPutUser(UserData user)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
        }

        protected override string Uri => "/user/profile";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Any gender other than Male is sent as "female".
            p["sex"] = user.Gender == UserGender.Male ? "male" : "female";
            p["weight"] = JsonConvertor.Format(user.Weight);
            p["height"] = JsonConvertor.Format(user.Height);
            p["ftp"] = JsonConvertor.Format(user.Ftp);
            p["skincolor"] = user.SkinColor;
            p["jersey_id"] = JsonConvertor.Format(user.JerseyId);
            p["jersey_color"] = user.JerseyColor;
        }

        protected override long ParseResult(object obj)
        {
            // The response body is reduced to a single long through JsonConvertor.ParseLong.
            return JsonConvertor.ParseLong(obj);
        }

        readonly UserData user;
    }
}
