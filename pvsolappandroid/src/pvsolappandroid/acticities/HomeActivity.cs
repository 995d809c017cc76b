/*
 * An activity that collects settings for a simulation request on four pages of a ViewFlipper and
 * then lists the results. The settings are compass and tilt angles (typed or read from the
 * orientation sensor), a module type, an area or power value, and a map position (the device
 * location or a geocoded address). Pages change through the navigation buttons or horizontal
 * swipes, and the current page lives in a static field shared by all instances. Geocoding and
 * location lookups run on plain threads, serialized by geocoderLock, and post UI changes through
 * RunOnUiThread. The simulation runs on the thread pool under simLock, and its result survives
 * configuration changes through the SimulationWrapper, while widget values go through the
 * saved-instance bundle.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.GoogleMaps;
using Android.Hardware;
using Android.Net;
using Android.Views.InputMethods;
using Android.Views.Animations;

using System.Collections.Generic;
using System.Threading;

using PVSOLAppLib.Simulation;

using pvsolappandroid.views;


namespace pvsolappandroid.acticities {
	
	/// <summary>
	/// SingleTop means that launching the activity while it is already on top reuses that instance
	/// instead of stacking a new one.
	/// </summary>
	[Activity(Label = "@string/appName", Theme = "@style/Theme.Main", LaunchMode=Android.Content.PM.LaunchMode.SingleTop)]
	public class HomeActivity : MonoDroid.ActionBarSample.ActionBarMapActivity, ISensorEventListener, ILocationListener, View.IOnTouchListener {
		
		/// <summary>
		/// Each index matches a PAGE_* constant; the page switch methods use the page number to
		/// pick the background for the navigation button at the same index.
		/// </summary>
		private int[] iconsUnchecked = new int[] {Resource.Drawable.navigation_unchanged_power, Resource.Drawable.navigation_unchanged_module, Resource.Drawable.navigation_unchanged_location, Resource.Drawable.navigation_unchanged_calc};
		private int[] iconsChecked = new int[] {Resource.Drawable.navigation_changed_power, Resource.Drawable.navigation_changed_module, Resource.Drawable.navigation_changed_location, Resource.Drawable.navigation_changed_calc};
		
		/// <summary>
		/// Finger position saved on touch down; OnTouchEvent compares it with the position on touch
		/// up to detect a swipe.
		/// </summary>
		private float touchDownValueX;
		private float touchDownValueY;
		
		/// <summary>
		/// Static, so the last page outlives a recreated activity (for example after rotation) and
		/// OnCreate can reopen it through setLayoutStateTo.
		/// </summary>
		private static int lastKnownLayoutState = PAGE_HOUSE;
		
		/// <summary>
		/// Serializes Geocoder calls between the threads started by WriteLocationToAddressField and
		/// SetAddressToMap; static, so it is shared by every instance.
		/// </summary>
		private static object geocoderLock = new object();
		/// <summary>
		/// Makes queued doSimulation runs (calc button, page switch, restore) request one after
		/// another instead of at the same time.
		/// </summary>
		private static object simLock = new object();
		
		/// <summary>
		/// Holds the Simulation, its last result and the list adapter; the same object is handed to
		/// the next instance through OnRetainNonConfigurationInstance.
		/// </summary>
		private SimulationWrapper savedInstance;
		
		/// <summary>
		/// In MAPMODE_LOCATION the map follows device location updates; in MAPMODE_ADDRESS it stays
		/// on a geocoded address and OnLocationChanged does nothing.
		/// </summary>
		private const int MAPMODE_LOCATION = 0;
		private const int MAPMODE_ADDRESS = 1;
		
		/// <summary>
		/// Page numbers are also child indexes of the ViewFlipper and indexes into the icon arrays;
		/// their order decides which page a swipe reaches.
		/// </summary>
		private const int PAGE_HOUSE = 0;
		private const int PAGE_MODULE = 1;
		private const int PAGE_WORLD = 2;
		private const int PAGE_CALC = 3;
		
		/// <summary>
		/// Values match the item order in moduleTypes, so the dialog's clicked index can be used
		/// directly.
		/// </summary>
		private const int MODULE_MONO = 0;
		private const int MODULE_POLY = 1;
		private const int MODULE_THIN = 2;
		
		/// <summary>
		/// Mirrors the angle of a compass or tilt view into a text view; OnSaveInstanceState saves
		/// that text and OnCreate reads it back.
		/// </summary>
		public class AngleChangeListener : OnAngleChangeListener{
			
			private TextView _textView;
			
			public AngleChangeListener(TextView textView){
				_textView = textView;
			}
			
			public void OnAngleChange(int angle) {
				_textView.Text = angle.ToString();
			}
		}
		
		private ToggleButton toggleButton;
		
		private MapView map;
		
		private MonoDroid.ActionBarSample.ActionBarAction shareAction;
		
		/// <summary>
		/// The position sent with each simulation; AnimateToLocation and SetAddressToMap replace
		/// it, and the bundle saves and restores it.
		/// </summary>
		private PVSOLAppLib.Simulation.GeoPoint geoLocation;
		
		private LocationManager _locMgr;
		private Geocoder geocdr;
		
		/// <summary>
		/// Cached short place name shared across instances; SetAddressToMap skips geocoding when
		/// the field text equals it.
		/// </summary>
		private static string mylocation_string;
		
		/// <summary>
		/// Left at default Criteria; WriteLocationToAddressField uses it to pick an enabled
		/// provider.
		/// </summary>
		private Criteria locationCriteria = new Criteria();
		
		private MyLocationOverlay _myLocationOverlay;
		
		private SingleOverlayItem overlay;
		
		/// <summary>
		/// Holds one of the MAPMODE_* values; its default of 0 means the map starts in location
		/// mode.
		/// </summary>
		private int mapMode;
		
		private int moduleSelected;
		
		private String[] moduleTypes;
		
		private bool isDebuggable;
		
		private ImageButton[] navigationButtons;
		
		/// <summary>
		/// Spinner entries in area mode. AREA_VALUES has 31 entries and KWP_VALUES has 21, so a key
		/// valid for area can be out of range for power.
		/// </summary>
		private int[] AREA_VALUES = {1,2,4,6,8,10,12,15,17,20,25,30,35,40,45,50,60,70,80,90,100,150,200,300,400,500,600,700,800,900,1000};
		
		private decimal[] KWP_VALUES = {1,2,4,6,8,10,12,15,17,20,25,30,35,40,45,50,60,70,80,90,100};
		
		/// <summary>
		/// Selected spinner position. The spinner handlers clamp it to the active array, and
		/// doSimulation indexes that array with it.
		/// </summary>
		private int powerOrAreaKey;
		
		protected override void OnCreate (Bundle bundle){
			
			base.OnCreate (bundle);
			
			geoLocation = new PVSOLAppLib.Simulation.GeoPoint();
			
			// True when the application carries the Debuggable flag.
			isDebuggable =  (0 != (Application.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable));
			
			SetContentView (Resource.Layout.house);
			
			ActionBar = FindViewById<MonoDroid.ActionBarSample.ActionBar> (Resource.Id.actionbar);
			ActionBar.CurrentActivity = this;
			ActionBar.SetHomeLogo (Resource.Drawable.action_bar_logo);
			
			// Always shows a help icon that starts HelpActivity.
			MonoDroid.ActionBarSample.MyActionBarAction helpAction = new MonoDroid.ActionBarSample.MyActionBarAction(this, new Intent(this, typeof(HelpActivity)), Resource.Drawable.action_bar_help){ ActionType = MonoDroid.ActionBarSample.ActionType.Always };
			ActionBar.AddAction(helpAction);
			
			
			// SAVE INSTANCE
			savedInstance = LastNonConfigurationInstance as SimulationWrapper;
			
			// Null on first start or when the previous instance retained nothing; a fresh
			// Simulation is created then.
			if(savedInstance == null) {
				savedInstance = new SimulationWrapper();
				savedInstance.simulation = new PVSOLAppLib.Simulation.Simulation();
			}
			
			
			// SWITCH LAYOUTS
			
			ImageButton powerSwitch = FindViewById<ImageButton>(Resource.Id.powerSwitch);
			powerSwitch.Click += delegate{
				switchLayoutStateTo(PAGE_HOUSE);
			};
			
			ImageButton moduleSwitch = FindViewById<ImageButton>(Resource.Id.moduleSwitch);
			moduleSwitch.Click += delegate{
				switchLayoutStateTo(PAGE_MODULE);
			};

			ImageButton locationSwitch = FindViewById<ImageButton>(Resource.Id.locationSwitch);
			locationSwitch.Click += delegate{
				switchLayoutStateTo(PAGE_WORLD);
			};
			
			ImageButton calcSwitch = FindViewById<ImageButton>(Resource.Id.calcSwitch);
			calcSwitch.Click += delegate{
				switchLayoutStateTo(PAGE_CALC);
			};
			
			
			// Order must follow the PAGE_* constants, because page numbers index this array.
			navigationButtons = new ImageButton[]{powerSwitch, moduleSwitch, locationSwitch, calcSwitch};
			
			// SENSOR
			SensorManager sensManager = (SensorManager)GetSystemService("sensor");
			
			// The orientation sensor reports azimuth in values[0] and pitch in values[1], both in
			// degrees; OnSensorChanged reads both.
			Sensor orientationSensor = sensManager.GetDefaultSensor(SensorType.Orientation);
			
			pvsolappandroid.views.CompassView cv = FindViewById<pvsolappandroid.views.CompassView>(Resource.Id.compassView1);
			TextView compassAngleView = FindViewById<TextView>(Resource.Id.compassAngle);
			
			pvsolappandroid.views.TiltAngleView tv = FindViewById<pvsolappandroid.views.TiltAngleView>(Resource.Id.tiltNeedle);
			TextView tiltAngleView = FindViewById<TextView>(Resource.Id.tiltAngle);
			
			// The bundle is non-null only when the activity is rebuilt from state that
			// OnSaveInstanceState wrote; the keys must match there.
			if(bundle != null){
				compassAngleView.Text = bundle.GetString("compassAngle");
				tiltAngleView.Text = bundle.GetString("tiltAngle");
				moduleSelected = bundle.GetInt("moduleType");
				ChangeModuleType(moduleSelected);
				mapMode = bundle.GetInt("mapMode");
				geoLocation.Lat = bundle.GetDouble("mapCenterLat");
				geoLocation.Lon = bundle.GetDouble("mapCenterLon");
				powerOrAreaKey = bundle.GetInt("powerOrAreaKey");
			}
			
			// The views start from the number shown in the text views: the layout text on first
			// start, the restored text after recreation.
			cv.SetAngle(Convert.ToInt32(compassAngleView.Text));
			tv.SetAngle(Convert.ToInt32(tiltAngleView.Text));
			
			cv.setOnAngleChangeListener(new AngleChangeListener(compassAngleView));
			tv.setOnAngleChangeListener(new AngleChangeListener(tiltAngleView));
			
			toggleButton = FindViewById<ToggleButton>(Resource.Id.toggleButton1);
			
			// While the toggle is checked, the sensor drives both views through OnSensorChanged
			// and screen rotation is locked, so moving the phone does not turn the layout.
			// Unchecking unregisters the sensor and lets the user's orientation setting apply
			// again. switchLayoutStateTo unchecks it when leaving the house page.
			toggleButton.CheckedChange += delegate {
				if (toggleButton.Checked){
					sensManager.RegisterListener(this, orientationSensor, SensorDelay.Ui);
					RequestedOrientation = Android.Content.PM.ScreenOrientation.Nosensor;
				} else {
					sensManager.UnregisterListener(this);
					RequestedOrientation = Android.Content.PM.ScreenOrientation.User;
				}
			};
			
			// SELECT MODULE IMAGE
			
			moduleTypes = new String[] {
				GetString (Resource.String.moduleMono),
				GetString (Resource.String.modulePoly),
				GetString (Resource.String.moduleThin)
			};
			
			ImageButton moduleImgView = FindViewById<ImageButton>(Resource.Id.moduleImage);
			
			// The dialog lists moduleTypes; the chosen index arrives in ModuleListClicked.
			moduleImgView.Click += delegate {
				AlertDialog.Builder builder = new AlertDialog.Builder(this);
				builder.SetTitle(Resource.String.selectModuleType);
				builder.SetItems(moduleTypes, ModuleListClicked);
				builder.Show();
			};

			// POWER OR AREA SELECTION
			RadioGroup powerOrAreaChooser = FindViewById<RadioGroup>(Resource.Id.powerOrAreaChooser);
			Spinner powerOrAreaSpinner = FindViewById<Spinner>(Resource.Id.powerOrAreaSpinner);
			
			// Switching units clamps the key into the new array: key 25 (500 m²) becomes 20 (100
			// kWp) when power is chosen. The adapter is rebuilt before SetSelection, because the
			// selection must refer to the new list.
			powerOrAreaChooser.CheckedChange += delegate(object sender, RadioGroup.CheckedChangeEventArgs e) {
				int checkedId = e.CheckedId;
				var powerorareaLabel = FindViewById<TextView>(Resource.Id.powerOrAreaLabel);
				if(checkedId == Resource.Id.radioArea){
					powerOrAreaKey = System.Math.Min(AREA_VALUES.Length-1,powerOrAreaKey);
					powerorareaLabel.Text = GetString(Resource.String.area);
				} else {
					powerOrAreaKey = System.Math.Min(KWP_VALUES.Length-1,powerOrAreaKey);
					powerorareaLabel.Text = GetString(Resource.String.power);
				}
				WriteValuesForPowerOrAreaSpinner();
				powerOrAreaSpinner.SetSelection(powerOrAreaKey,true);
			};
			
			// Also fires when the selection is set from code; the same clamping keeps the key
			// valid for doSimulation.
			powerOrAreaSpinner.ItemSelected += delegate(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e) {
				if(powerOrAreaChooser.CheckedRadioButtonId == Resource.Id.radioArea){
					powerOrAreaKey = System.Math.Min(AREA_VALUES.Length-1, powerOrAreaSpinner.SelectedItemPosition);
				} else {
					powerOrAreaKey = System.Math.Min(KWP_VALUES.Length-1, powerOrAreaSpinner.SelectedItemPosition);
				}
			};
			
			// The list must be restored before setLayoutStateTo may start a request with the key.
			if(bundle != null){
				// Checking the saved radio button fires the CheckedChange handler above, which
				// rebuilds the adapter and clamps the key.
				powerOrAreaChooser.Check(bundle.GetInt("powerOrArea"));
			}
			
			powerOrAreaSpinner.SetSelection(powerOrAreaKey);
			
			WriteValuesForPowerOrAreaSpinner();
			
			// adapter with geocoding function
			if(geocdr == null){
				geocdr = new Geocoder(this);
			}
			
			// position display zeug
			ImageButton resetLocationImageButton = FindViewById<ImageButton>(Resource.Id.resetLocationImageButton);
				// Returns the map to the device position, forces a fresh reverse geocode (true),
				// and sets location mode so later updates move the map again.
				resetLocationImageButton.Click += delegate(object sender, EventArgs e) {
				AnimateToLocation();
				WriteLocationToAddressField(true);
				mapMode = MAPMODE_LOCATION;
			};
			
			
			TextView addressField = FindViewById<TextView>(Resource.Id.positionTextField);
			
			// Enter is consumed on both key down and key up so the field gets no newline; the
			// search starts only on key up with non-empty text, so one press searches once. Other
			// keys pass through.
			addressField.KeyPress += delegate(object sender, Android.Views.View.KeyEventArgs e) {
				if(e.KeyCode == Keycode.Enter){
					e.Handled = true;
					if(e.Event.Action == KeyEventActions.Up && addressField.Text != null && !addressField.Text.Equals("")){
						SetLocation();
					}
				}else{
					e.Handled = false;
				}
			};
			
			Button locationSearchButton = FindViewById<Button>(Resource.Id.positionSearchButton);
			locationSearchButton.Click += delegate(object sender, EventArgs e) {
				SetLocation();
			};
			
			ListView resultList = FindViewById<ListView>(Resource.Id.resultList);
			// Touches on the result list are forwarded to OnTouch, so swipes over the list still
			// change pages.
			resultList.SetOnTouchListener(this);
			
			// Rechne los bitte Button
			Button calcBtn = FindViewById<Button>(Resource.Id.calcButton);
			calcBtn.Click += delegate {
				RequestResults();
			};
			
			// Btton wich starts website
			Intent urlIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://www.gardazo-software.com"));
			
			// Tapping the menu area opens a fixed web address in a browser.
			LinearLayout menuLayout = FindViewById<LinearLayout>(Resource.Id.linearLayoutMenu);
			menuLayout.Click += delegate {
				StartActivity (urlIntent);
			};
			
			// Shows the remembered page without animation. Unlike switchLayoutStateTo, it runs
			// even when the page equals lastKnownLayoutState, so reopening on the calc page
			// requests results again.
			setLayoutStateTo(lastKnownLayoutState);
		}
		
		
		/// <summary>
		/// Hides the keyboard, geocodes the typed text and enters address mode so device updates no
		/// longer move the map.
		/// </summary>
		private void SetLocation(){
			TextView addressField = FindViewById<TextView>(Resource.Id.positionTextField);
			string memAddressstr = addressField.Text;
			
			InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(addressField.WindowToken, 0);
			
			SetAddressToMap(memAddressstr);
			mapMode = MAPMODE_ADDRESS;
		}
		
		
		
		/// <summary>
		/// Runs from OnResume and every provider callback. It creates the map view once and picks
		/// an enabled provider with coarse accuracy. If no provider is enabled, it only sets the
		/// zoom and leaves no overlay and no updates. RequestLocationUpdates asks for at most one
		/// update per 2,000,000 ms (about 33 minutes) and per 5 m of movement.
		/// </summary>
		private void InitMap(){
			if (map == null){
				LinearLayout linearLayoutMap = FindViewById<LinearLayout>(Resource.Id.linearLayoutMap);
				string apiKey = "YOUR_MAPS_API_KEY";
				map = new MapView(this, apiKey);
				linearLayoutMap.AddView(map);
				map.Clickable = false;
			}
			
			if(_locMgr == null){
				_locMgr = GetSystemService("location") as LocationManager;
			}
			
			Criteria criteria = new Criteria();
			criteria.Accuracy = Accuracy.Coarse;
			criteria.PowerRequirement = Power.NoRequirement;
			
			String bestProvider = _locMgr.GetBestProvider(criteria, true);
			
			if(bestProvider != null){
				// MAP
				_locMgr.RequestLocationUpdates(bestProvider, 2000000,5,this);
				
				if(_myLocationOverlay == null){
					_myLocationOverlay = new MyLocationOverlay(this, map);
				}
				
				// InitMap runs repeatedly, so this check keeps the overlay from being added twice.
				if(!map.Overlays.Contains(_myLocationOverlay)){
					map.Overlays.Add(_myLocationOverlay);
				}
				
				// In address mode the field text is geocoded again; SetAddressToMap skips that
				// when the text equals the cached place name.
				if(mapMode == MAPMODE_LOCATION){
					AnimateToLocation();
					WriteLocationToAddressField(false);
				}else{
					var addressField = FindViewById<TextView>(Resource.Id.positionTextField);
					string addressstr = addressField.Text;
					SetAddressToMap(addressstr);
				}
			}
			
			// The zoom is reset to 10 on every call, with or without a provider.
			map.Controller.SetZoom(10);
		}
		
		
		/// <summary>
		/// Rebuilds the spinner list from the radio state; each label is the number plus a unit, so
		/// 15 becomes "15 m²" or "15 kWp". A new adapter resets the selection, so callers set it
		/// afterwards.
		/// </summary>
		private void WriteValuesForPowerOrAreaSpinner() {
			RadioGroup powerOrAreaChooser = FindViewById<RadioGroup>(Resource.Id.powerOrAreaChooser);
			Spinner powerOrAreaSpinner = FindViewById<Spinner>(Resource.Id.powerOrAreaSpinner);
			if(powerOrAreaChooser.CheckedRadioButtonId == Resource.Id.radioArea){
				ArrayAdapter<string> areaAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, Array.ConvertAll(AREA_VALUES, item => item + " m²"));
				powerOrAreaSpinner.Adapter = areaAdapter;
				areaAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			}else{
				ArrayAdapter<string> kwpAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, Array.ConvertAll(KWP_VALUES, item => item + " kWp"));
				powerOrAreaSpinner.Adapter = kwpAdapter;
				kwpAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			}
		}
		
		private void ModuleListClicked(object sender, DialogClickEventArgs e){
			
			// e.Which is the clicked row in moduleTypes and therefore a MODULE_* value.
			moduleSelected = e.Which;
			
			ChangeModuleType(moduleSelected);
		}
		
		private void ChangeModuleType(int moduleSelected){
			ImageButton moduleImgView = FindViewById<ImageButton>(Resource.Id.moduleImage);
				TextView moduleTextView = FindViewById<TextView>(Resource.Id.moduleTextView);

				// A value outside 0 to 2 leaves the image and text unchanged.
				switch (moduleSelected){
					case MODULE_MONO:
						moduleImgView.SetImageResource(Resource.Drawable.icon_module_crystal);
						moduleTextView.Text = GetString(Resource.String.moduleMono);
						break;
					case MODULE_POLY:
						moduleImgView.SetImageResource(Resource.Drawable.icon_module_poly);
						moduleTextView.Text = GetString(Resource.String.modulePoly);
						break;
					case MODULE_THIN:
						moduleImgView.SetImageResource(Resource.Drawable.icon_module_cis);
						moduleTextView.Text = GetString(Resource.String.moduleThin);
						break;
				}
		}
			
		public void OnLocationChanged(Android.Locations.Location location){
			// Updates are ignored in address mode so a searched address stays centred.
			if(mapMode == MAPMODE_LOCATION){
				AnimateToLocation(location);
				WriteLocationToAddressField(false);
			}
		}
		
		public void OnStatusChanged(String str, Availability a, Bundle b){
			// Any provider status change reruns InitMap, which picks the best enabled provider
			// again and registers for its updates.
			InitMap();
		}
		
		public void OnProviderDisabled(String str){
			InitMap();
		}
		
		public void OnProviderEnabled(String str){
			InitMap();
		}
		
		private void AnimateToLocation(Android.Locations.Location location){
			
			// The maps GeoPoint takes integer microdegrees: a latitude of 52.52 becomes 52520000.
			int latitude = (int) (location.Latitude *1e6);
			int longitude = (int) (location.Longitude *1e6);
			
			Android.GoogleMaps.GeoPoint myLocation = new Android.GoogleMaps.GeoPoint(latitude, longitude);
			map.Controller.AnimateTo(myLocation);
			map.Invalidate();
			// Replaces geoLocation so the next simulation uses the point the map now shows.
			geoLocation = new PVSOLAppLib.Simulation.GeoPoint();
			geoLocation.Lat = location.Latitude;
			geoLocation.Lon = location.Longitude;
		}
		
			
		/// <summary>
		/// Picks the fix with the smallest Accuracy value (tightest radius) among the enabled
		/// providers' last known fixes; returns null if none has a fix.
		/// </summary>
		private Android.Locations.Location getLastKnownLocation(){
			
			IList<String> providers = _locMgr.GetProviders (true);
				Android.Locations.Location bestLocation = null;
				
				foreach (String provider in providers) {
					Android.Locations.Location l = _locMgr.GetLastKnownLocation(provider);
					if (l == null) {
						continue;
					}
					if (bestLocation == null || l.Accuracy < bestLocation.Accuracy) {
						bestLocation = l;
					}
				}
				return bestLocation;
		}
		
		/// <summary>
		/// Reads the last fix off the UI thread and moves the map on the UI thread. Without a fix
		/// nothing happens; an exception shows the lostLocation toast.
		/// </summary>
		private void AnimateToLocation(){
				
				new Thread(new ThreadStart (delegate {
					try{
						Android.Locations.Location location = getLastKnownLocation();
						
						if(location != null){
							RunOnUiThread(
								delegate(){
									AnimateToLocation(location);
								}
							);
						}
					}catch(Exception){
						RunOnUiThread(
							delegate(){
								Toast.MakeText(this, GetString(Resource.String.lostLocation), ToastLength.Short).Show();
							}
						);
							
					}
				})).Start();
			}
		
		/// <summary>
		/// With fetch_new true, or when nothing is cached yet, it reverse-geocodes the last known
		/// fix under geocoderLock and caches the place name; otherwise it reuses the cache. The
		/// field is written on the UI thread. Any exception on the way shows the lostLocation toast
		/// and leaves the field as it was.
		/// </summary>
		private void WriteLocationToAddressField(bool fetch_new){
			new Thread(new ThreadStart (delegate {
				try{
					lock(geocoderLock){
						if(fetch_new || mylocation_string == null){
							var provider = _locMgr.GetBestProvider(locationCriteria, true);
							Android.Locations.Location location = _locMgr.GetLastKnownLocation(provider);
							if (location == null) {
								location = getLastKnownLocation();
							}
							IList<Android.Locations.Address> addresses = geocdr.GetFromLocation(location.Latitude, location.Longitude, 1);
							// At most one result is requested and copied into a one-slot array; an
							// empty list leaves the slot null.
							Android.Locations.Address[] addressArray = new Android.Locations.Address[1];
							addresses.CopyTo(addressArray, 0);
							Android.Locations.Address lAddress = addressArray[0];
							mylocation_string = GetAddressString(lAddress);
						}
					}
					RunOnUiThread(
						delegate(){
							var addressField = FindViewById<TextView>(Resource.Id.positionTextField);
							addressField.Text = mylocation_string;
						}
					);
				}catch(Exception){
					RunOnUiThread(
						delegate(){
							Toast.MakeText(this, GetString(Resource.String.lostLocation), ToastLength.Short).Show();
						}
					);
				}
			})).Start();
		}
		
		
		private void SetAddressToMap(String addressStr){
			// Skips geocoding when the text is the cached place name, for example when the field
			// still shows what WriteLocationToAddressField wrote.
			if(!addressStr.Equals(mylocation_string)){
				new Thread(new ThreadStart (delegate {
					try{
						lock(geocoderLock){
							IList<Android.Locations.Address> addresses = geocdr.GetFromLocationName(addressStr, 1);
							Android.Locations.Address[] addressArray = new Android.Locations.Address[1];
							addresses.CopyTo(addressArray, 0);
							Android.Locations.Address myAddress = addressArray[0];
							// Only posts the map update; the lock is released once the post is
							// queued.
							RunOnUiThread(
								delegate(){
									// A null slot means the geocoder returned no match, which
									// produces the addressNotFound toast.
									if(myAddress != null){
										int latitude = (int) (myAddress.Latitude *1e6);
										int longitude = (int) (myAddress.Longitude *1e6);
										
										Android.GoogleMaps.GeoPoint myPoint = new Android.GoogleMaps.GeoPoint(latitude, longitude);
										SetOverlayToMap(myPoint);
										map.Controller.AnimateTo(myPoint);
										map.Invalidate();
										
										geoLocation = new PVSOLAppLib.Simulation.GeoPoint();
										geoLocation.Lat = myAddress.Latitude;
										geoLocation.Lon = myAddress.Longitude;
										
										string foundAddressStr = GetAddressString(myAddress);
										
										// Caches the found place name, then
										// WriteLocationToAddressField(false) writes that cached
										// name back, so the typed text is replaced by the short
										// place name.
										if(foundAddressStr != null){
											mylocation_string = foundAddressStr;
											WriteLocationToAddressField(false);
										}
									}else{
										Toast.MakeText(this, GetString(Resource.String.addressNotFound), ToastLength.Short).Show();
									}
								}
							);
						}
					}catch(Exception){
						RunOnUiThread(
							delegate(){
								Toast.MakeText(this, GetString(Resource.String.geocoderFailed), ToastLength.Short).Show();
							}
						);
					}
				})).Start();
			}
		}
		
		/// <summary>
		/// Walks from locality to country and returns the first field that is set; an address with
		/// only an admin area returns that area. It returns null when every field is missing.
		/// </summary>
		public string GetAddressString(Android.Locations.Address address){
			string str = address.Locality;
			if(str == null){
				str = address.SubLocality;
				if(str == null){
					str = address.AdminArea;
					if(str == null){
						str = address.SubAdminArea;
						if(str == null){
							str = address.CountryName;
						}
					}
				}
			}
			
			return str;
		}
		
		public void SetOverlayToMap(Android.GoogleMaps.GeoPoint point){
			// Only one home marker is shown: the previous overlay is removed before the new one is
			// added.
			if(overlay != null){
				map.Overlays.Remove(overlay);
			}
			
			Drawable marker = Resources.GetDrawable(Resource.Drawable.home);
			OverlayItem item = new OverlayItem(point, null, null);
			overlay = new SingleOverlayItem(marker, item);
			
			map.Overlays.Add(overlay);
		}
		/// <summary>
		/// Ignores out-of-range targets and the current page, so swiping past the first or last
		/// page does nothing. The slide direction follows whether the target lies left or right of
		/// the current page. Leaving the house page unchecks the toggle, whose handler unregisters
		/// the sensor.
		/// </summary>
		public void switchLayoutStateTo(int switchTo){
			ViewFlipper mViewFlipper = FindViewById<ViewFlipper>(Resource.Id.viewFlipper1);
			
			if(switchTo < 0 || switchTo > mViewFlipper.ChildCount-1 || switchTo == lastKnownLayoutState){
				return;
			}
			
			if(switchTo != PAGE_HOUSE){
				toggleButton.Checked = false;
			}
			
			if(lastKnownLayoutState > switchTo){
				mViewFlipper.SetInAnimation(this, Resource.Animation.viewflipper_infromleft);
				mViewFlipper.SetOutAnimation(this, Resource.Animation.viewflipper_outtoright);
			}else{
				mViewFlipper.SetInAnimation(this, Resource.Animation.viewflipper_infromright);
				mViewFlipper.SetOutAnimation(this, Resource.Animation.viewflipper_outtoleft);
			}
			
			navigationButtons[lastKnownLayoutState].SetBackgroundResource(iconsUnchecked[lastKnownLayoutState]);
			navigationButtons[switchTo].SetBackgroundResource(iconsChecked[switchTo]);
			
			// Entering the calc page requests results. Leaving it clears the list and the share
			// action after 800 ms, so the outgoing page stays filled while it slides out, and only
			// if the user has not returned in the meantime.
			if(switchTo == PAGE_CALC){
				RequestResults();
			}else if(lastKnownLayoutState == PAGE_CALC){
				ThreadPool.QueueUserWorkItem(new WaitCallback( o => {
					Thread.Sleep(800);
					RunOnUiThread(
						delegate(){
							if(lastKnownLayoutState != PAGE_CALC){
								ListView resultView = FindViewById<ListView>(Resource.Id.resultList);
								resultView.Adapter = null;
								ActionBar.RemoveAction(shareAction);
							}
						}
					);
				}));
			}
			
			mViewFlipper.DisplayedChild = switchTo;
			lastKnownLayoutState = switchTo;
		}
		
		/// <summary>
		/// Like switchLayoutStateTo but without animation setup, toggle handling or result
		/// clearing, and it does not skip the current page; OnCreate uses it to restore the page.
		/// </summary>
		public void setLayoutStateTo(int switchTo){
			ViewFlipper mViewFlipper = FindViewById<ViewFlipper>(Resource.Id.viewFlipper1);
			
			if(switchTo < 0 || switchTo > mViewFlipper.ChildCount-1){
				return;
			}
			
			if(switchTo == PAGE_CALC){
				RequestResults();
			}
			
			navigationButtons[lastKnownLayoutState].SetBackgroundResource(iconsUnchecked[lastKnownLayoutState]);
			navigationButtons[switchTo].SetBackgroundResource(iconsChecked[switchTo]);
			
			mViewFlipper.DisplayedChild = switchTo;
			lastKnownLayoutState = switchTo;
		}
		
		public bool OnTouch(View v, MotionEvent e){
			OnTouchEvent(e);
			// Returning false lets the list still handle the touch itself for scrolling and
			// clicks.
			return false;
		}
		
		/// <summary>
		/// A finger moving left (positive x) moves to the next page and a finger moving right moves
		/// to the previous one. Actions other than down and up return true.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e){
			if(e.Action == MotionEventActions.Down){
				touchDownValueX = e.GetX();
				touchDownValueY = e.GetY();
				return false;
			}else if (e.Action == MotionEventActions.Up){
				float upValueX = e.GetX();
				float upValueY = e.GetY();
				
				float x = touchDownValueX - upValueX;
				float y = touchDownValueY - upValueY;
				
				// A swipe needs more than 30 px of horizontal travel, larger than the vertical travel
				// either way. Down at (200,100) and up at (150,90) gives x=50, y=10, which moves
				// to the next page.
				if(x > 30 && x > Math.Abs(y)){
					switchLayoutStateTo(lastKnownLayoutState + 1);
					return false;
				}else if(x < -30 && -x > Math.Abs(y)){
					switchLayoutStateTo(lastKnownLayoutState - 1);
					return false;
				}
			}
			return true;
		}
		
		private void RequestResults(){
			// doSimulation runs on a thread-pool thread; it posts all UI changes back through
			// RunOnUiThread.
			ThreadPool.QueueUserWorkItem(new WaitCallback(doSimulation));
		}
		
		
		/// <summary>
		/// Shows the adapter stored in savedInstance, so a recreated activity shows the retained
		/// result without a new request.
		/// </summary>
		private void DisplayResult(){
			HideRequestAnimation();
			SimViewAdapter adapter = new SimViewAdapter(this, savedInstance.simAdapter);
			
			ListView resultView = FindViewById<ListView>(Resource.Id.resultList);
			resultView.Visibility = ViewStates.Visible;
			resultView.Clickable = true;
			resultView.Adapter = adapter;
		}
		
		private void UpdateGuiNetError(){
			UpdateGuiError(GetString(Resource.String.errorGetResults));
		}
		
		/// <summary>
		/// Replaces the list with a message and brings back the calc button so the user can retry.
		/// </summary>
		private void UpdateGuiError(string msg){
			HideRequestAnimation();
			
			ListView resultView = FindViewById<ListView>(Resource.Id.resultList);
			resultView.Visibility = ViewStates.Invisible;
			resultView.Clickable = false;
			
			TextView resultLabelView = FindViewById<TextView>(Resource.Id.resultLabel);
			resultLabelView.Visibility = ViewStates.Visible;
			resultLabelView.Text = msg;
			
			Button calcBtn = FindViewById<Button>(Resource.Id.calcButton);
			calcBtn.Visibility = ViewStates.Visible;
			calcBtn.Clickable = true;

		}
		
		/// <summary>
		/// Clears the list, hides the label and button, and starts the spinning animation;
		/// HideRequestAnimation stops only the animation, and the callers restore the other views.
		/// </summary>
		private void StartRequestAnimation(){
			ListView resultView = FindViewById<ListView>(Resource.Id.resultList);
			resultView.Adapter = null;
			TextView resultLabelView = FindViewById<TextView>(Resource.Id.resultLabel);
			resultLabelView.Visibility = ViewStates.Invisible;
			
			Button calcBtn = FindViewById<Button>(Resource.Id.calcButton);
			calcBtn.Visibility = ViewStates.Invisible;
			
			ImageView resultAnimationView = FindViewById<ImageView>(Resource.Id.resultAnimation);
			Animation myanim = AnimationUtils.LoadAnimation (this, Resource.Animation.rotate);
			resultAnimationView.StartAnimation(myanim);
			resultAnimationView.Visibility = ViewStates.Visible;
			
		}
		
		public void HideRequestAnimation(){
			ImageView resultAnimationView = FindViewById<ImageView>(Resource.Id.resultAnimation);
			resultAnimationView.ClearAnimation();
			resultAnimationView.Visibility = ViewStates.Invisible;
		}
		
		public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy){
		}
		
		// MOTION-SENSOR
		public void OnSensorChanged (SensorEvent e){
			// The compass reading (values[0]) and the pitch (values[1]) are truncated to ints; the
			// Orientation and Angle of the OrientationData built from them go to the views, whose
			// listeners update the angle texts.
			TiltAngleView tv = FindViewById<TiltAngleView>(Resource.Id.tiltNeedle);
			pvsolappandroid.views.CompassView cv = FindViewById<pvsolappandroid.views.CompassView>(Resource.Id.compassView1);
			
			IList<float> valArr = e.Values;
			
			int compVal = (int)valArr[0];
			int tiltVal = (int)valArr[1];
			
			OrientationData data = new OrientationData(compVal, tiltVal);
				
			cv.SetAngle(data.Orientation);
			tv.SetAngle(data.Angle);
		}
		
		public override Java.Lang.Object OnRetainNonConfigurationInstance(){
			// The returned object reaches the next instance as LastNonConfigurationInstance in
			// OnCreate.
			base.OnRetainNonConfigurationInstance();
			return savedInstance;
		}
		
		protected override void OnSaveInstanceState(Bundle outState) {
			TextView tiltAngleView = FindViewById<TextView>(Resource.Id.tiltAngle);
			TextView compassAngleView = FindViewById<TextView>(Resource.Id.compassAngle);
			
			var powerOrAreaChooser = FindViewById<RadioGroup>(Resource.Id.powerOrAreaChooser);
			
			outState.PutString("tiltAngle", tiltAngleView.Text);
			outState.PutString("compassAngle", compassAngleView.Text);
			outState.PutInt("moduleType", moduleSelected);
			// Stores the checked radio button id, which OnCreate passes straight to Check.
			outState.PutInt("powerOrArea", powerOrAreaChooser.CheckedRadioButtonId);
			outState.PutInt("powerOrAreaKey", powerOrAreaKey);
			outState.PutInt("mapMode", mapMode);
			outState.PutDouble("mapCenterLat", geoLocation.Lat);
			outState.PutDouble("mapCenterLon", geoLocation.Lon);

			base.OnSaveInstanceState(outState);
		}
		
		/// <summary>
		/// Rebuilds the share action from the current simulation; it is added at position 0 only
		/// while the calc page is showing.
		/// </summary>
		private void CreateShareAction(){
			ActionBar.RemoveAction(shareAction);
			shareAction = new MonoDroid.ActionBarSample.MyActionBarAction(this, CreateShareIntent(), Resource.Drawable.action_bar_share){ ActionType = MonoDroid.ActionBarSample.ActionType.Always };
			
			if(lastKnownLayoutState == PAGE_CALC){
				ActionBar.AddAction(shareAction, 0);
			}
			
		}
		
		/// <summary>
		/// Builds a plain-text summary: the settings first, then one "name: value unit" line for
		/// each result tuple, offered through a chooser.
		/// </summary>
		private Intent CreateShareIntent(){
			
			Intent shareIntent = new Intent(Intent.ActionSend);
			shareIntent.SetType("text/plain");
			Simulation sim = savedInstance.simulation;
			// share string
			string shareString = GetString(Resource.String.share_action_text) + "\r\n";
			shareString += "===\r\n";
			shareString += GetString(Resource.String.orientation) + ": ";
			shareString += sim.Orientation + "°\r\n";
			shareString += GetString(Resource.String.angle) + ": ";
			shareString += sim.Angle + "°\r\n";
			shareString += GetString(Resource.String.module) + ": ";
			switch (sim.Module){
				case Simulation.Modules.POLYKRISTALL:
					shareString += GetString(Resource.String.moduleMono) + "\r\n";
					break;
				case Simulation.Modules.MONOKRISTALL:
					shareString += GetString(Resource.String.modulePoly) + "\r\n";
					break;
				case Simulation.Modules.CIS:
					shareString += GetString(Resource.String.moduleThin) + "\r\n";
					break;
			}
			// Only the active size setting, area or power, is written.
			if(sim.PowerOrArea == Simulation.PowerOrAreaEnum.AREA){
				shareString += GetString(Resource.String.area) + ": ";
				shareString += sim.Area + " m²\r\n";
			}else{
				shareString += GetString(Resource.String.power) + ": ";
				shareString += sim.Power + " kWp\r\n";
			}
			shareString += "\r\n";
			shareString += GetString(Resource.String.simResultHeading) + "\r\n";
			shareString += "===\r\n";
			foreach (Tuple<string, string, string> t in savedInstance.simAdapter){
				shareString += t.Item1 + ": " +  t.Item2 + " " + t.Item3 + "\r\n";
			}
			shareIntent.PutExtra("android.intent.extra.TEXT", shareString);
			
			return Intent.CreateChooser(shareIntent, "Share");
		}
		
		protected override bool IsRouteDisplayed {
			get{
				return false;
			}
		}
		
		/// <summary>
		/// Runs on a thread-pool thread and copies the angles, module, size and position into the
		/// shared Simulation. If sim.Changed is true and a network is connected, it shows the
		/// animation, sends the request and stores the result and a new adapter; otherwise it
		/// reuses the stored adapter. Without a connection it shows the network error and returns
		/// before DisplayResult.
		/// </summary>
		private void doSimulation(Object o){
			
			pvsolappandroid.views.TiltAngleView tv = FindViewById<pvsolappandroid.views.TiltAngleView>(Resource.Id.tiltNeedle);
			pvsolappandroid.views.CompassView cv = FindViewById<pvsolappandroid.views.CompassView>(Resource.Id.compassView1);
			RadioGroup powerOrAreaChooser = FindViewById<RadioGroup>(Resource.Id.powerOrAreaChooser);
			
			PVSOLAppLib.Simulation.SimulationRequest req = new PVSOLAppLib.Simulation.SimulationRequest();
			
			Simulation sim = savedInstance.simulation;
			
			sim.Angle = tv.GetAngle();
			sim.Orientation = cv.GetAngle();
			
			switch(moduleSelected){
				case MODULE_MONO:
					sim.Module = Simulation.Modules.POLYKRISTALL;
					break;
				case MODULE_POLY:
					sim.Module = Simulation.Modules.MONOKRISTALL;
					break;
				case MODULE_THIN:
					sim.Module = Simulation.Modules.CIS;
					break;
			}
			
			// POWER OR AREA SETTINGS
			
			if(powerOrAreaChooser.CheckedRadioButtonId == Resource.Id.radioArea){
				sim.PowerOrArea = Simulation.PowerOrAreaEnum.AREA;
				// powerOrAreaKey has been clamped by the spinner handlers to the array of the
				// current mode.
				sim.Area = AREA_VALUES[powerOrAreaKey];
				// The unused size is set to zero, so only one of area and power is non-zero.
				sim.Power = 0;
			}else{
				sim.PowerOrArea = Simulation.PowerOrAreaEnum.POWER;
				sim.Area = 0;
				sim.Power = KWP_VALUES[powerOrAreaKey];
			}
			
			sim.Point = geoLocation;
			
			try{
				lock(simLock){
					if(sim.Changed){
						ConnectivityManager cm = GetSystemService("connectivity") as ConnectivityManager;
						NetworkInfo netInfo = cm.ActiveNetworkInfo;
						if (netInfo != null && netInfo.IsConnected) {
							RunOnUiThread(
								delegate(){
									StartRequestAnimation();
								}
							);
							
							PVSOLAppLib.Simulation.SimResult resp = req.Request(sim);
							savedInstance.result = resp;
							savedInstance.simAdapter = new SimAdapter(this, resp);
						}else{
							RunOnUiThread(
								delegate(){
									UpdateGuiNetError();
								}
							);
							return;
						}
					}
					RunOnUiThread(
						delegate(){
							DisplayResult();
							CreateShareAction();
						}
					);
				}
			} catch (System.Net.WebException) {
				RunOnUiThread(
					delegate(){
						UpdateGuiNetError();
					}
				);
			}catch (Exception e1){
				RunOnUiThread(
					delegate(){
						UpdateGuiError("Error:\nSource: "+e1.Source+"\nMessage:\n"+e1.Message);
					}
				);
			}
		}
		
		protected override void OnResume(){
			base.OnResume();
			
			// OnPause unregistered the sensor, so it is registered again if the toggle is still
			// checked.
			if(toggleButton.Checked){
				SensorManager sensManager = (SensorManager)GetSystemService("sensor");
				sensManager.RegisterListener(this, sensManager.GetDefaultSensor(SensorType.Orientation), SensorDelay.Ui);
			}
			
			InitMap();
			
			try{
				// When no provider was enabled, InitMap never created the overlay, and this call
				// ends in the catch and its toast.
				_myLocationOverlay.EnableMyLocation();
			}catch{
				Toast.MakeText(this, GetString(Resource.String.geocoderFailed), ToastLength.Long).Show();
			}
		}
		
		
		/// <summary>
		/// Location updates and the sensor stop while the activity is hidden. The empty catch covers
		/// a manager or overlay that was never created.
		/// </summary>
		protected override void OnPause(){
			base.OnPause();
			
			((SensorManager)GetSystemService("sensor")).UnregisterListener(this);
			
			try{
				_locMgr.RemoveUpdates(this);
				
				_myLocationOverlay.DisableMyLocation();
			}catch{
				
			}
		}
	}
}
