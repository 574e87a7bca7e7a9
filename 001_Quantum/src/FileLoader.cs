namespace Quantum {
	public class FileLoader
	{
		/// <summary>
		/// Static and shared by every caller; a later Init replaces the loader for all subsequent
		/// loads.
		/// </summary>
		private static IFileLoader _loaderInstance;

		/// <summary>
		/// Sets the file loader used by <see cref="Load"/>.
		/// This has to be called somewhere before first simulation begins.
		/// </summary>
		/// <param name="loader">File loader</param>
		public static void Init(IFileLoader loader)
		{
			_loaderInstance = loader;
		}

		/// <summary>
		/// Loads file from specified path.
		/// </summary>
		/// <param name="path">File path</param>
		/// <returns>File as blob of bytes</returns>
		public static byte[] Load(string path) {
			// There is no null check, so calling this before Init throws a NullReferenceException.
			return _loaderInstance.Load(path);
		}
	}
}
