/*
 * Serializable per-user settings record that UserDao stores as JSON, with field initializers
 * giving the defaults for new records.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.User.Settings {

	[System.Serializable]
	public class UserSettingsData : BaseData {

		public const float DefaultUiScale = 1;
		/// <summary>
		/// UserManager resets UIScale to DefaultUiScale when the value is not exactly one of these
		/// entries, using exact float equality.
		/// </summary>
		public static readonly float[] UiScaleValues = new float[] { 1, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };

		public const float DefaultRealityLevel = 1;
		/// <summary>
		/// Same rule for RealityLevel: a value such as 0.8 is not listed, so it is reset to 1 when
		/// the settings are read.
		/// </summary>
		public static readonly float[] RealityLevels = new float[] { 0.30f, 0.50f, 0.70f, 0.90f, 1, 1.10f, 1.25f, 1.50f };

		public string RememberMe;
		public int SelectedRouteId;
		public RiderCameraDistance RiderCameraDistance = RiderCameraDistance.Far;
		public float GraphicScale;
		public bool VideoSmoothing;
		public MapType MapType;
		public bool RaceMode;
		public float MapCameraDistance;
		public float MapCameraAngle;
		public bool MapTerrain;
		public bool AltitudeDetail;
		public bool AutoLoopTraining;
		public PowerUnit PowerUnit;
		public float UIScale = DefaultUiScale;
		public bool RouteAutoPause = true;
		public float RealityLevel = DefaultRealityLevel;
		public bool WarmUpEnabled = true;
		public bool CoolDownEnabled = true;
	}
}
