/*
 * Turns a remote fitting protocol string into RemoteFittingInitiationData. Non-protocol input
 * yields null, input that cannot form a URI yields Empty, and otherwise parameters are read from
 * the query by fixed keys.
 */
using System;
using System.Web;

namespace ProFit.Host.Common.RemoteFitting
{
	public static class RemoteFittingInitiationDataFactory
	{
		public static RemoteFittingInitiationData GetRemoteFittingInitiationData(string message)
		{
			if (!RemoteFittingApplicationHelper.IsRemoteFittingInitiationAction(message))
			{
				return null;
			}

			var validMessage = message;
			// Only one trailing slash is removed: "x/" becomes "x", but "x//" becomes "x/".
			if (validMessage.EndsWith("/"))
			{
				validMessage = validMessage.Remove(message.Length - 1, 1);
			}

			var remoteFittingInitiationUri = GetRemoteFittingInitiationUri(validMessage);
			if (remoteFittingInitiationUri != null)
			{
				return ParseRemoteFittingInitiationUri(remoteFittingInitiationUri);
			}

			return RemoteFittingInitiationData.Empty;
		}

		private static RemoteFittingInitiationData ParseRemoteFittingInitiationUri(Uri uri)
		{
			// When Query is empty, the parameters are taken from PathAndQuery instead. A leading
			// "//" is stripped so that the first key parses without those characters.
			var queryString = string.IsNullOrEmpty(uri.Query) ? uri.PathAndQuery : uri.Query;
			if (queryString.StartsWith("//"))
			{
				queryString = queryString.Remove(0, 2);
			}

			var nameValueCollection = HttpUtility.ParseQueryString(queryString);
			
			// An identifier that is missing or not a valid GUID becomes null rather than causing a
			// failure.
			var officeSystemPatientId = Guid.TryParse(nameValueCollection["officeSystemId"], out var parsedOfficeSystemPatientId) ? parsedOfficeSystemPatientId : (Guid?)null;
			var mobilePatientId = Guid.TryParse(nameValueCollection["patientId"], out var parsedMobilePatientId) ? parsedMobilePatientId : (Guid?)null;
			var officeSystemName = nameValueCollection["osName"];
			var moduleId = nameValueCollection["moduleId"];
			var email = nameValueCollection["email"];
			var authenticationToken = nameValueCollection["authToken"];

			return new RemoteFittingInitiationData(
				officeSystemPatientId,
				mobilePatientId,
				officeSystemName,
				moduleId,
				email,
				authenticationToken);
		}

		private static Uri GetRemoteFittingInitiationUri(string remoteFittingInitiationMessage)
		{
			try
			{
				return new Uri("https://" + remoteFittingInitiationMessage);
			}
			catch (UriFormatException)
			{
				return null;
			}
		}
	}
}
