using System;
namespace JalviRel
{
	/// <summary>
	/// 表示一个Unix时间戳
	/// </summary>
	public class PosixTime
	{
		/// <summary>
		/// Unix纪元时间，1970年1月1日0时0分0秒 GMT
		/// </summary>
		private static DateTime beginDateUTC;
		private DateTime timeValue;

		static PosixTime()
		{
			beginDateUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		}

		/// <summary>
		/// 将Unix时间戳转换为本地时间
		/// </summary>
		public DateTime DateTime
		{
			get
			{
				return this.timeValue.ToLocalTime();
			}
		}

		/// <summary>
		/// 获取用世界标准时 UTC 表示的当前对象的值
		/// </summary>
		public DateTime DateTimeUTC
		{
			get
			{
				return this.timeValue;
			}
		}

		/// <summary>
		/// 转换为Unix时间戳
		/// </summary>
		public long Time
		{
			get
			{
				// Integer division truncates toward zero, so 1.5 s before the epoch gives -1.
				return (this.timeValue - beginDateUTC).Ticks / TimeSpan.TicksPerSecond;
			}
		}

		/// <summary>
		/// 初始化 <see cref="T:JalviRel.PosixTime" /> 类的新实例
		/// </summary>
		/// <param name="value">表示到1970年1月1日0:00:00 UTC的秒数</param>
		public PosixTime(long value)
		{
			timeValue = beginDateUTC.AddSeconds(value);
		}

		/// <summary>
		/// 初始化 <see cref="T:JalviRel.PosixTime" /> 类的新实例
		/// </summary>
		/// <param name="time">日期时间</param>
		public PosixTime(DateTime time)
		{
			// Utc values are kept as they are; Local and Unspecified values are treated as local
			// time and converted.
			this.timeValue = time.ToUniversalTime();
		}

		public override string ToString()
		{
			return this.DateTime.ToString();
		}
	}
}
