// Stand-in for Microsoft SQL Server: writes the TDS reply tokens (login, environment changes, result sets,
// DONE and ERROR) that System.Data.SqlClient reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    sealed class TdsWriter
    {
        public const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        // Chinese_Taiwan_Stroke_CI_AS: LCID 0x0404, case, kana and width insensitive (code page 950).
        static readonly byte[] Collation = { 0x04, 0x04, 0xD0, 0x00, 0x00 };
        static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter w;

        public TdsWriter()
        {
            w = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public byte[] ToArray() => buffer.ToArray();

        public void Bytes(byte[] data) => w.Write(data);

        void BVarChar(string s)
        {
            s = s ?? "";
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        // Writes a token with a 2-byte length in front of the body.
        void Token(byte token, Action body)
        {
            w.Write(token);
            long start = buffer.Position;
            w.Write((ushort)0);
            body();
            long end = buffer.Position;
            buffer.Position = start;
            w.Write((ushort)(end - start - 2));
            buffer.Position = end;
        }

        public void EnvChange(byte type, string newValue, string oldValue) => Token(0xE3, () =>
        {
            w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        });

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, () =>
        {
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        });

        /// <summary>
        /// Every collation change reports this one fixed collation with an empty old value,
        /// whatever database the session uses; SQL Server reports the collation of the current
        /// database.
        /// </summary>
        public void EnvChangeCollation() => EnvChange(7, Collation, new byte[0]);

        public void LoginAck() => Token(0xAD, () =>
        {
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar("Microsoft SQL Server");
            w.Write(new byte[] { 12, 0, 0x07, 0xD0 });
        });

        /// <summary>
        /// Every error goes out with the same fixed state, severity, server name localhost, empty
        /// procedure name and line number, whatever the statement; SQL Server fills these fields
        /// from the error it actually raised.
        /// </summary>
        public void Error(int number, string message) => Token(0xAA, () =>
        {
            message = message ?? "";
            w.Write(number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)Math.Min(message.Length, 4000));
            w.Write(Encoding.Unicode.GetBytes(message.Length > 4000 ? message.Substring(0, 4000) : message));
            BVarChar("localhost");
            BVarChar("");
            w.Write(1);
        });

        // Returns the position of the status field so that the last DONE of a batch can lose its MORE bit.
        public long Done(byte token, int status, int command, long count)
        {
            w.Write(token);
            long position = buffer.Position;
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
            return position;
        }

        public void Results(List<StatementResult> results, bool rpc)
        {
            long last = -1;
            foreach (StatementResult result in results ?? new List<StatementResult>())
            {
                if (result.Rows != null)
                {
                    ResultSet(result.Rows);
                    last = Done(rpc ? DoneInProc : DoneToken, DoneMore | DoneCount, 0xC1, result.Rows.Rows.Count);
                }
                else if (result.RowsAffected >= 0)
                {
                    last = Done(rpc ? DoneInProc : DoneToken, DoneMore | DoneCount, 0, result.RowsAffected);
                }
            }
            if (rpc || last < 0)
            {
                Done(rpc ? DoneProc : DoneToken, 0, 0, 0);
            }
            else
            {
                buffer.GetBuffer()[last] &= unchecked((byte)~DoneMore);
            }
        }

        void ResultSet(ResultSet rs)
        {
            int count = rs.Columns.Count;
            bool[] isMax = new bool[count];
            w.Write((byte)0x81);
            w.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                Column c = rs.Columns[i];
                w.Write(0);
                w.Write((ushort)0x0009);
                switch (c.Type)
                {
                    case SqlType.Int: w.Write(new byte[] { 0x26, 4 }); break;
                    case SqlType.SmallInt: w.Write(new byte[] { 0x26, 2 }); break;
                    case SqlType.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                    case SqlType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                    case SqlType.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                    case SqlType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                    // Any column type not listed above is sent as nvarchar with its values as
                    // text, while SQL Server sends each column under its own declared type.
                    default:
                        isMax[i] = rs.Rows.Exists(row => row[i] != null && ToText(row[i]).Length > 4000);
                        w.Write((byte)0xE7);
                        w.Write((ushort)(isMax[i] ? 0xFFFF : 8000));
                        w.Write(Collation);
                        break;
                }
                BVarChar(c.Name);
            }
            foreach (object[] row in rs.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    Value(rs.Columns[i], row[i], isMax[i]);
                }
            }
        }

        void Value(Column c, object v, bool isMax)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (v == null || v is DBNull)
            {
                if (c.Type != SqlType.NVarChar)
                {
                    w.Write((byte)0);
                }
                else if (isMax)
                {
                    w.Write(ulong.MaxValue);
                }
                else
                {
                    w.Write((ushort)0xFFFF);
                }
                return;
            }
            switch (c.Type)
            {
                case SqlType.Int: w.Write((byte)4); w.Write(Convert.ToInt32(v, inv)); break;
                case SqlType.SmallInt: w.Write((byte)2); w.Write(Convert.ToInt16(v, inv)); break;
                case SqlType.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(v, inv)); break;
                case SqlType.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v, inv)); break;
                case SqlType.Bit:
                    w.Write((byte)1);
                    w.Write((byte)((v is string s ? s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, inv)) ? 1 : 0));
                    break;
                case SqlType.DateTime:
                    DateTime d = v is DateTime dt ? dt : DateTime.Parse(Convert.ToString(v, inv), inv);
                    w.Write((byte)8);
                    w.Write((d.Date - BaseDate).Days);
                    w.Write((uint)Math.Min(Math.Round(d.TimeOfDay.Ticks * 0.3 / 10000), 25919999));
                    break;
                default:
                    byte[] text = Encoding.Unicode.GetBytes(ToText(v));
                    if (isMax)
                    {
                        w.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            w.Write(text.Length);
                            w.Write(text);
                        }
                        w.Write(0);
                    }
                    else
                    {
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    break;
            }
        }

        static string ToText(object v) => v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
