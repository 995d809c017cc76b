// Stand-in for the Android platform and the Google Maps add-on (Mono for Android): the device's
// sensor, location, geocoder, connectivity and map, with only the members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Hardware
{
	public enum SensorType { Orientation = 3 }

	public enum SensorDelay { Fastest, Game, Ui, Normal }

	public enum SensorStatus { Unreliable, AccuracyLow, AccuracyMedium, AccuracyHigh }

	public class Sensor : Java.Lang.Object
	{
	}

	public class SensorEvent : Java.Lang.Object
	{
		public IList<float> Values { get; internal set; }
	}

	public interface ISensorEventListener
	{
		void OnAccuracyChanged (Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged (SensorEvent e);
	}

	public class SensorManager : Java.Lang.Object
	{
		internal List<ISensorEventListener> Listeners = new List<ISensorEventListener> ();

		/// <summary>
		/// Always returns a sensor in this stub, while Android returns null when the device has no
		/// sensor of that type.
		/// </summary>
		public Sensor GetDefaultSensor (SensorType type)
		{
			return new Sensor ();
		}

		public bool RegisterListener (ISensorEventListener listener, Sensor sensor, SensorDelay rate)
		{
			if (!Listeners.Contains (listener))
				Listeners.Add (listener);
			return true;
		}

		public void UnregisterListener (ISensorEventListener listener)
		{
			Listeners.Remove (listener);
		}
	}
}

namespace Android.Locations
{
	public enum Accuracy { NoRequirement, Fine, Coarse }

	public enum Power { NoRequirement, Low, Medium, High }

	public enum Availability { OutOfService, TemporarilyUnavailable, Available }

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public Power PowerRequirement { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public double Latitude { get; internal set; }
		public double Longitude { get; internal set; }
		public float Accuracy { get; internal set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged (Location location);
		void OnProviderDisabled (string provider);
		void OnProviderEnabled (string provider);
		void OnStatusChanged (string provider, Availability status, Bundle extras);
	}

	// The gps and network providers share the device's one fix; "gps off" disables both.
	public class LocationManager : Java.Lang.Object
	{
		internal List<ILocationListener> Listeners = new List<ILocationListener> ();
		internal bool Enabled = true;
		internal Location Fix;

		public IList<string> GetProviders (bool enabledOnly)
		{
			return enabledOnly && !Enabled ? new List<string> () : new List<string> { "gps", "network" };
		}

		/// <summary>
		/// The criteria are ignored here; this stub gives the first of gps and network, or null
		/// when enabledOnly is set and location is off, while Android picks by accuracy and power.
		/// </summary>
		public string GetBestProvider (Criteria criteria, bool enabledOnly)
		{
			return GetProviders (enabledOnly).FirstOrDefault ();
		}

		public void RequestLocationUpdates (string provider, long minTime, float minDistance, ILocationListener listener)
		{
			GetLastKnownLocation (provider);
			if (!Listeners.Contains (listener))
				Listeners.Add (listener);
		}

		public Location GetLastKnownLocation (string provider)
		{
			Device.Current.Check ("ACCESS_FINE_LOCATION");
			if (provider == null)
				throw new Java.Lang.IllegalArgumentException ("invalid provider: null");
			return Enabled ? Fix : null;
		}

		public void RemoveUpdates (ILocationListener listener)
		{
			Listeners.Remove (listener);
		}
	}

	public class Address : Java.Lang.Object
	{
		public string Locality { get; internal set; }
		public string SubLocality { get; internal set; }
		public string AdminArea { get; internal set; }
		public string SubAdminArea { get; internal set; }
		public string CountryName { get; internal set; }
		public double Latitude { get; internal set; }
		public double Longitude { get; internal set; }
	}

	// Replacement of the geocoding server over the gazetteer file beside this assembly
	// (name;admin area;country;lat;lon a line). Like the real one it needs the network.
	public class Geocoder : Java.Lang.Object
	{
		static List<Address> places;

		public Geocoder (Context context)
		{
			if (places == null)
				places = File.ReadAllLines (Path.Combine (Path.GetDirectoryName (new System.Uri (typeof (Geocoder).Assembly.CodeBase).LocalPath), "gazetteer.txt"))
					.Select (l => l.Split (';')).Select (p => new Address { Locality = p [0], AdminArea = p [1], CountryName = p [2],
						Latitude = double.Parse (p [3], System.Globalization.CultureInfo.InvariantCulture),
						Longitude = double.Parse (p [4], System.Globalization.CultureInfo.InvariantCulture) }).ToList ();
		}

		IList<Address> Lookup (IEnumerable<Address> found, int maxResults)
		{
			if (!Device.Current.Network)
				throw new IOException ("Service not Available");
			return found.Take (maxResults).ToList ();
		}

		/// <summary>
		/// A null name throws NullReferenceException from Trim in this stub, where Android's
		/// Geocoder throws IllegalArgumentException.
		/// </summary>
		public IList<Address> GetFromLocationName (string locationName, int maxResults)
		{
			return Lookup (places.Where (a => string.Equals (a.Locality, locationName.Trim (), StringComparison.OrdinalIgnoreCase)), maxResults);
		}

		// The nearest places within 100 km, by great-circle distance.
		public IList<Address> GetFromLocation (double latitude, double longitude, int maxResults)
		{
			Func<Address, double> km = a => 6371 * Math.Acos (Math.Min (1, Math.Sin (Rad (latitude)) * Math.Sin (Rad (a.Latitude))
				+ Math.Cos (Rad (latitude)) * Math.Cos (Rad (a.Latitude)) * Math.Cos (Rad (a.Longitude - longitude))));
			// Latitudes beyond ±90 and longitudes beyond ±180 pass unchecked in this stub, while
			// Android's Geocoder throws IllegalArgumentException for them.
			return Lookup (places.Where (a => km (a) < 100).OrderBy (km), maxResults);
		}

		static double Rad (double degrees)
		{
			return degrees * Math.PI / 180;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		string uri;

		public static Uri Parse (string uriString)
		{
			return new Uri { uri = uriString };
		}

		public override string ToString ()
		{
			return uri;
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo {
			get {
				Device.Current.Check ("ACCESS_NETWORK_STATE");
				return Device.Current.Network ? new NetworkInfo { IsConnected = true } : null;
			}
		}
	}
}

namespace Android.GoogleMaps
{
	using Android.Views;

	public abstract class MapActivity : Activity
	{
		protected abstract bool IsRouteDisplayed { get; }
	}

	public class GeoPoint : Java.Lang.Object
	{
		public int LatitudeE6 { get; private set; }
		public int LongitudeE6 { get; private set; }

		public GeoPoint (int latitudeE6, int longitudeE6)
		{
			LatitudeE6 = latitudeE6;
			LongitudeE6 = longitudeE6;
		}

		public override string ToString ()
		{
			return string.Format (System.Globalization.CultureInfo.InvariantCulture, "{0:0.000000},{1:0.000000}", LatitudeE6 / 1e6, LongitudeE6 / 1e6);
		}
	}

	public class MapController : Java.Lang.Object
	{
		internal MapView Map;

		/// <summary>
		/// The level is neither clamped nor checked in this stub, while the Maps add-on clamps it
		/// to 1 to 21 and returns the level it set.
		/// </summary>
		public int SetZoom (int zoomLevel)
		{
			return Map.Zoom = zoomLevel;
		}

		public void AnimateTo (GeoPoint point)
		{
			Map.MapCenter = point;
		}
	}

	public class MapView : ViewGroup
	{
		internal int Zoom = 1;

		public MapView (Context context, string apiKey) : base (context)
		{
			Controller = new MapController { Map = this };
			MapCenter = new GeoPoint (0, 0);
			Overlays = new List<Overlay> ();
		}

		public MapController Controller { get; private set; }
		public GeoPoint MapCenter { get; internal set; }
		public IList<Overlay> Overlays { get; private set; }

		internal override string Describe ()
		{
			return base.Describe () + " centre " + MapCenter + " zoom " + Zoom + string.Concat (Overlays.Select (o => ", " + o));
		}
	}

	public class Overlay : Java.Lang.Object
	{
	}

	public class OverlayItem : Java.Lang.Object
	{
		internal GeoPoint Point;

		public OverlayItem (GeoPoint point, string title, string snippet)
		{
			Point = point;
		}
	}

	public abstract class ItemizedOverlay : Overlay
	{
		Drawable marker;
		List<OverlayItem> items = new List<OverlayItem> ();

		protected ItemizedOverlay (Drawable defaultMarker)
		{
			marker = defaultMarker;
		}

		/// <summary>
		/// Returns the drawable with its bounds untouched in this stub, while the Maps add-on sets
		/// them so the drawable's bottom centre sits on the item's point.
		/// </summary>
		protected static Drawable BoundCenterBottom (Drawable balloon)
		{
			return balloon;
		}

		protected void Populate ()
		{
			items = Enumerable.Range (0, Size ()).Select (i => (OverlayItem)CreateItem (i)).ToList ();
		}

		protected abstract Java.Lang.Object CreateItem (int i);

		public abstract int Size ();

		public override string ToString ()
		{
			return string.Join (", ", items.Select (i => marker.Name + " at " + i.Point));
		}
	}

	public class MyLocationOverlay : Overlay
	{
		bool enabled;

		public MyLocationOverlay (Context context, MapView mapView)
		{
		}

		/// <summary>
		/// Always true in this stub, while the Maps add-on returns false when no location source
		/// could be enabled.
		/// </summary>
		public bool EnableMyLocation ()
		{
			return enabled = true;
		}

		public void DisableMyLocation ()
		{
			enabled = false;
		}

		public override string ToString ()
		{
			var fix = Device.Current.Locations.Enabled ? Device.Current.Locations.Fix : null;
			return "my location " + (enabled && fix != null ? new GeoPoint ((int)(fix.Latitude * 1e6), (int)(fix.Longitude * 1e6)).ToString () : "off");
		}
	}
}
