/*
 * Sets up Dapper so that Guid, DateTime and TimeSpan values are stored as text and parsed back. It
 * also starts the SQLitePCL native bundle. Configure must run before any query, because Dapper
 * keeps its type handlers in one static, process-wide table. Each handler's SetValue writes the
 * text form into the command parameter, and its Parse turns the column value into its string form
 * before converting it. The nullable handlers turn null into DBNull on write and DBNull back into
 * null on read.
 */
using Dapper;
using System;
using System.Data;
using SQLitePCL;
namespace Business.Core
{
    public static class DapperConfig
    {
        public static void Configure()
        {
            // Batteries.Init loads the SQLite provider, so it has to come before any SQLite
            // connection is opened.
            Batteries.Init();
            // GUID tipini SQLite TEXT olarak işleyecek handler ekleniyor
            SqlMapper.AddTypeHandler(new GuidHandler());
            SqlMapper.AddTypeHandler(new DateTimeHandler());
            SqlMapper.AddTypeHandler(new NullableGuidHandler());
            SqlMapper.AddTypeHandler(new NullableDateTimeHandler());
            SqlMapper.AddTypeHandler(new TimeSpanHandler());


        }
    }

    /// <summary>
    /// Writes a Guid as its string form and reads it back from that text.
    /// </summary>
    public class GuidHandler : SqlMapper.TypeHandler<Guid>
    {
        public override void SetValue(IDbDataParameter parameter, Guid value)
        {
            parameter.Value = value.ToString();
        }

        public override Guid Parse(object value)
        {
            // Going through ToString makes this work whether the provider hands back text or a
            // Guid object; text that is not a Guid makes Guid.Parse throw.
            return Guid.Parse(value.ToString());
        }
    }

    public class NullableGuidHandler : SqlMapper.TypeHandler<Guid?>
    {
        public override void SetValue(IDbDataParameter parameter, Guid? value)
        {
            // The cast to object lets the null-coalescing operator pick DBNull.Value, so a null
            // Guid is sent as SQL NULL rather than left unset.
            parameter.Value = value?.ToString() ?? (object)DBNull.Value;
        }

        public override Guid? Parse(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            return Guid.Parse(value.ToString());
        }
    }

    public class DateTimeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
            // Only whole seconds are written: 14:05:09.750 is stored ending in 14:05:09, so the
            // 750 ms are dropped, and DateTimeKind is not kept either.
            parameter.Value = value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public override DateTime Parse(object value)
        {
            // A NULL column becomes DateTime.MinValue instead of throwing.
            if (value == null || value == DBNull.Value)
                return DateTime.MinValue;
            return DateTime.Parse(value.ToString());
        }
    }

    public class NullableDateTimeHandler : SqlMapper.TypeHandler<DateTime?>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime? value)
        {
            if(value != null)
                        
            parameter.Value = value.Value.ToString("yyyy-MM-dd HH:mm:ss");
            else
                parameter.Value = DBNull.Value;

        }

        public override DateTime? Parse(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            return DateTime.Parse(value.ToString());
        }
    }


    /// <summary>
    /// Writes a time of day as its text form, such as "08:00:00", and reads it back from that text.
    /// </summary>
    public class TimeSpanHandler : SqlMapper.TypeHandler<TimeSpan>
    {
        public override void SetValue(IDbDataParameter parameter, TimeSpan value)
        {
            // TimeSpan.ToString uses the constant format, so one day and two hours becomes
            // "1.02:00:00", which Parse below reads back to the same value.
            parameter.Value = value.ToString();
        }

        public override TimeSpan Parse(object value)
        {
            return TimeSpan.Parse(value.ToString());
        }
    }

}
