/*
 * Declares the video playback types in the library's own namespace: enums for web player library
 * choice, orientation, stereo layout and projection mapping, a start-and-duration struct, and
 * interfaces for player lifecycle, texture supply and subtitles, with implementers supplying all
 * behaviour.
 */
namespace RenderHeads.Media.AVProVideo {
	public static class WebGL {
		public enum ExternalLibrary {
			None = 0,
			DashJs = 1,
			HlsJs = 2,
			Custom = 3
		}
	}

	public enum Orientation {
		Landscape = 0,
		LandscapeFlipped = 1,
		Portrait = 2,
		PortraitFlipped = 3,
	}

	public enum StereoEye {
		Both = 0,
		Left = 1,
		Right = 2
	}

	public enum StereoPacking {
		None = 0,
		TopBottom = 1,
		LeftRight = 2,
		CustomUV = 3,
	}

	public struct TimeRange {
		public float startTime;
		public float duration;
	}

	public enum VideoMapping {
		Unknown = 0,
		Normal = 1,
		EquiRectangular360 = 2,
		EquiRectangular180 = 3,
		CubeMap3x2 = 4
	}

	public interface IMediaPlayer {
		void OnEnable();

		void Update();

		void Render();
	}

	public interface IMediaProducer
	{
		int GetTextureCount();

		/// <summary>
		/// Calling GetTexture() with no argument asks for index 0.
		/// </summary>
		UnityEngine.Texture GetTexture(int index = 0);

		int GetTextureFrameCount();

		bool SupportsTextureFrameCount();

		long GetTextureTimeStamp();

		bool RequiresVerticalFlip();

		UnityEngine.Matrix4x4 GetYpCbCrTransform();
	}

	public interface IMediaSubtitles
	{
		bool LoadSubtitlesSRT(string data);

		int GetSubtitleIndex();

		string GetSubtitleText();
	}
}
