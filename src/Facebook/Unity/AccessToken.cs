namespace Facebook.Unity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Facebook.MiniJSON;

    /// <summary>
    /// Encapsulates all of the available permissions and login status
    /// information for an immutable access token instance.
    /// </summary>
    public class AccessToken
    {
        public AccessToken(
            string tokenString,
            string userId,
            DateTime expirationTime,
            IEnumerable<string> permissions)
        {
            // An empty string is rejected here as well as null.
            if (string.IsNullOrEmpty(tokenString))
            {
                throw new ArgumentNullException("tokenString");
            }

            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }

            // DateTime.MinValue is treated as an expiration that was never set.
            if (expirationTime == DateTime.MinValue)
            {
                throw new ArgumentException("Expiration time is unassigned");
            }

            // Null is rejected, but an empty permission list is accepted.
            if (permissions == null)
            {
                throw new ArgumentNullException("permissions");
            }

            this.TokenString = tokenString;
            this.ExpirationTime = expirationTime;
            this.Permissions = permissions;
            this.UserId = userId;
        }

        /// <summary>
        /// Gets the AccessToken for the current state of the Unity SDK.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <value>A string which represents the access token.</value>
        public string TokenString { get; internal set; }

        /// <summary>
        /// Gets the expiration time.
        /// </summary>
        /// <value>The time at which the access token expires.</value>
        public DateTime ExpirationTime { get; internal set; }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <value>An IEnumerable of strings containing permission names.</value>
        public IEnumerable<string> Permissions { get; internal set; }

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        /// <value>The numeric Facebook id for the authenticated user.</value>
        public string UserId { get; internal set; }

        /// <summary>
        /// Serializes the current <see cref="Facebook.Unity.AccessToken"/> to a JSON formatted string.
        /// </summary>
        /// <returns>JSON formatted string which represents the current access token.</returns>
        internal string ToJson()
        {
            var result = new Dictionary<string, string>();
            // Permissions are stored as one comma-joined string, so an empty list gives an empty
            // value.
            result[LoginResult.PermissionsKey] = string.Join(",", this.Permissions.ToArray());
            // The expiration is written as a total-seconds number in text form, under the same
            // keys that LoginResult defines.
            result[LoginResult.ExpirationTimestampKey] = Utilities.TotalSeconds(this.ExpirationTime).ToString();
            result[LoginResult.AccessTokenKey] = this.TokenString;
            result[LoginResult.UserIdKey] = this.UserId;

            return Json.Serialize(result);
        }
    }
}
