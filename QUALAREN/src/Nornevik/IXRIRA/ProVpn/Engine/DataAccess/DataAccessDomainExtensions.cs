/*
 * Counts configured data-access domains for a request: DomainCount picks the DB, SC or IP
 * collection by request type, then filters entries by connection state with Connected or
 * Disconnected.
 */
using QUALAREN.DataAccess;
using Nornevik.IXRIRA.ProVpn.Engine.Configuration;
using Nornevik.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornevik.IXRIRA.ProVpn.Engine.DataAccess
{
	public static class DataAccessDomainExtensions {
		public static IEnumerable<DataAccessDomain> Connected(this IEnumerable<DataAccessDomain> items) {
			// Runs at call time, since the method returns a deferred Where query rather than being
			// an iterator.
			Validator.AssertNotNull(items, "items");

			// An entry with AppState.Any matches both filters; for entries Any, Connected and
			// Disconnected, Connected yields two.
			return items.Where(item => item.AppState == AppState.Any || item.AppState == AppState.Connected);
		}

		public static IEnumerable<DataAccessDomain> Disconnected(this IEnumerable<DataAccessDomain> items) {
			Validator.AssertNotNull(items, "items");

			return items.Where(item => item.AppState == AppState.Any || item.AppState == AppState.Disconnected);
		}

		public static uint DomainCount(this DataAccessDomains dataAccessDomains, IxriraVpnHttpRequestType requestType, bool isConnected) {
			Validator.AssertNotNull(dataAccessDomains, "dataAccessDomains");

			IEnumerable<DataAccessDomain> dataAccessDecs;
			switch(requestType) {
				case IxriraVpnHttpRequestType.LoadBillingInfo:
					dataAccessDecs = dataAccessDomains.DB;
					break;
				case IxriraVpnHttpRequestType.LoadStaticData:
					dataAccessDecs = dataAccessDomains.SC;
					break;
				case IxriraVpnHttpRequestType.LoadIpInfo:
					dataAccessDecs = dataAccessDomains.IP;
					break;
				default:
					// Any other request type has no matching collection.
					throw new NotImplementedException();
			}

			return (uint)(isConnected ? dataAccessDecs.Connected().Count() : dataAccessDecs.Disconnected().Count());
		}
	}
}
