namespace BestHTTP.Decompression.Zlib
{
	/// <summary>
	/// These are the three deflate paths: Store copies blocks unchanged, while Fast and Slow trade
	/// speed for compression.
	/// </summary>
	internal enum DeflateFlavor
	{
		Store,
		Fast,
		Slow
	}

	/// <summary>
	/// This is the outcome of one deflate step. NeedMore wants more input or output space, and the
	/// Finish states track the final block.
	/// </summary>
	internal enum BlockState
	{
		NeedMore,
		BlockDone,
		FinishStarted,
		FinishDone
	}

	/// <summary>
	/// An enum for the CompressionLevel parameter to the constructor for 
	/// ZlibCodec
	/// </summary>
	public enum CompressionLevel
	{
		/// <summary>
		/// None means that the data will be simply stored, with no change at all.
		/// </summary>
		None	= 0,

		/// <summary>
		/// None and Level0 share 0; both store data uncompressed.
		/// </summary>
		Level0 = 0,

		/// <summary>
		/// Same as Level1.
		/// </summary>
		BestSpeed= Level1,

		/// <summary>
		/// The fastest but least effective compression.
		/// </summary>
		Level1	= 1,

		/// <summary>
		/// Levels 2 to 5 fall between Level1, the fastest, and Default at 6. Higher numbers trade
		/// speed for smaller output.
		/// </summary>
		Level2	= 2,

		Level3	= 3,

		Level4	= 4,

		Level5	= 5,

		/// <summary>
		/// A good default level. Does not favor speed too much, 
		/// but still compresses well.
		/// </summary>
		Default	= 6,

		/// <summary>
		/// Level6 equals Default, just as Level9 equals BestCompression. A switch cannot list two
		/// names with one value as separate case labels.
		/// </summary>
		Level6	= 6,

		Level7	= 7,

		Level8	= 8,


		/// <summary>
		/// Same as LEVEL9: 
		/// </summary>
		BestCompression	= 9,

		/// <summary>
		/// The greatest amount of compression.
		/// </summary>
		Level9	= 9
	}

	/// <summary>
	/// Whether to compress or to decompress.
	/// </summary>
	public enum CompressionMode
	{
		Compress,
		Decompress
	}

	/// <summary>
	/// Describes how to flush the current zlib buffer.
	/// </summary>
	public enum FlushType	{ None, Partial, Sync, Full, Finish }

	/// <summary>
	/// The compression strategy to use. 
	/// </summary>
	/// <remarks>
	/// This is only effective in conjunction with the ZLIB compressor.
	/// </remarks>
	public enum CompressionStrategy
	{
		Default, Filtered, HuffmanOnly
	}

	/// <summary>
	/// Constants in the Zlib Library
	/// </summary>
	public static class ZlibConstants
	{
		/// <summary>
		/// The maximum number of window bits for the Deflate algorithm.
		/// </summary>
		public const int WindowBitsMax = 15;

		/// <summary>
		/// The default number of window bits for the Deflate algorithm.
		/// </summary>
		public const int WindowBitsDefault = 15;

		#region ZLIB error code definitions

		/// <summary>
		/// Indicates everything is A-OK
		/// </summary>
		public const int Z_OK = 0;

		/// <summary>
		/// Indicates the stream is over.
		/// </summary>
		public const int Z_STREAM_END = 1;

		/// <summary>
		/// Indicates a dictionary is needed.
		/// </summary>
		public const int Z_NEED_DICT = 2;

		/// <summary>
		/// Indicates something really bad happened.
		/// </summary>
		public const int Z_STREAM_ERROR = -2;

		/// <summary>
		/// Indicates the data is invalid.
		/// </summary>
		public const int Z_DATA_ERROR = -3;

		/// <summary>
		/// Indicates a buffer error.
		/// </summary>
		public const int Z_BUF_ERROR = -5;

		#endregion

		/// <summary>
		/// Default size of the workspace for compression.
		/// </summary>
		public const int WorkingBufferSizeDefault = 16384;

		/// <summary>
		/// The minimum size of the workspace for compression.
		/// </summary>
		public const int WorkingBufferSizeMin = 1024;
	}
}
