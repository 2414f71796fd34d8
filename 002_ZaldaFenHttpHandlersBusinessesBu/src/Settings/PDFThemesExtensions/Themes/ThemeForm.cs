using DotLiquid;
using DotLiquid.FileSystems;
using HttpFramework;
using System;
using System.Buffers.Text;
using System.Data;
using System.Dynamic;
using System.Net.Http;
using System.Text;
using System.Web;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Themes
{
	[ProtoBuf.ProtoContract]
	internal sealed class ThemeForm : NakedVueForm<Model.Theme>
	{
		protected override void OnSource(Model.Theme form, Model.Object source)
		{
			if (source is Model.Theme theme)
			{
				form.Name = theme.Name;
				form.Template = theme.Template;
			}
			if (string.IsNullOrWhiteSpace(form.Template))
			{
				form.Template = Encoding.UTF8.GetString(Convert.FromBase64String("CjwhRE9DVFlQRSBodG1sPgo8IS0tIG1qbWwgMy4zLjQg" +
					"LSB1bW1lciA5IEFwciAyMDAzMjUxODInMSc=").Concat(Convert.FromBase64String("CiAgPGJyPgogIDxtamwgeG1sbnM6bWp3PSdodHRwOi8vcHJvdG90eXBlb" +
					"y5vZmZpY2UubmV0L214bWwnPgogICAgPG1qLWJvZHk+CiAgICAgIDxtai1zZWN0aW9uIHBhZGRpbmctYm90dG9tPScwc" +
					"HgnIHBhZGRpbmc9JzZweCAxMnB4IDJweCcgYmFja2dyb3VuZC1jb2xvcj0nI2Y0NDMzNicgc3R5bGU9J2JhY2tncmV" +
					"vdW5kLWltYWdlOiBsaW5lYXItZ3JhZGllbnQoMjM5ZGVnLCAjZjQzMzM2LCAjZmYyOTFmKTsnPgogICAgICAgIDxtai1" +
					"jb2x1bW4gd2lkdGg9JzIwMHB4JyBzdHlsZT0ndHJhbnNmb3JtOiBza2V3WSgtNWRlZykgdHJhbnNsYXRlWSgtMTBweCk" +
					"gdHJhbnNsYXRleCgtMTBweCk7Jz4KICAgICAgICAgIDxtai1pbWFnZSBzcmM9J2h0dHBzOi8vdXBsb2FkLndpa2ltZWR" +
					"pYS5vcmcvd2lraXBlZGlhL2NvbW1vbnMvYy8xNS9DZXJibXZpZXctMTIxNy5qcGcnIGFsdD0nJyBocmVmPScnIGNsYXN" +
					"zPSdtY2Itc3RyaXBlcyBjb2RlLXBlbiBkYXRlLWNhbGVuZGFyIGVsZWN0cm8tZ3VpdGFyIHByb2R1Y3QtaGVhZGxpbmU" +
					"gcGVuY2lsLWNvbmUgcGVuY2lsIHRhZ3MgY29kZS1ub3RhdGlvbiBmYWNlYm9vay0yJyB3aWR0aD0nNDBweCcgc3R5bGU" +
					"9J2JhY2tncm91bmQtY29sb3I6I2Y0NDMzNjsgYWxpZ24taXRlbXM6IGNlbnRlcmAnPjwvbWotaW1hZ2U+CiAgICAgICA" +
					"gICA8bWotdGV4dCBoZWlnaHQ9JzIwcHgnIGZvbnQtc2l6ZT0nMjBweCcgZm9udC1mYW1pbHk9J2J1dHRvbnNpdGUgc3Z" +
					"ncyBjaGFydHMgZ3JpZHMnIHBhZGRpbmc9JzhweCcgdGV4dC1hbGlnbj0nY2VudGVyJyBjb2xvcj0nI0Y0NDMzNicgeWV" +
					"1bWJlci1zaXplPScxMyc+PC9tai10ZXh0PgogICAgICAgIDwvbWotY29sdW1uPgogICAgICAgIDxtai1jb2x1bW4gd2l" +
					"kdGg9JzIwMHB4JyBzdHlsZT0ndHJhbnNmb3JtOiBza2V3WSg1ZGVnKSB0cmFuc2xhdGVZKDEwcHgpIHRyYW5zbGF0ZXg" +
					"oMTBweCk7Jz4KICAgICAgICAgIDxtai10ZXh0IGhlaWdodD0nMTZweCcgZm9udC1zaXplPScxMHB4JyBwYWRkaW5nPSc4b" +
					"HB4JyB0ZXh0LWFsaWduPSdyaWdodCcgY29sb3I9JyNGNDQzMzYnPjwvbWotdGV4dD4KICAgICAgICA8L21qLWNvbHVtb" +
					"j4KICAgICAgPC9tai1zZWN0aW9uPgogICAgICA8bWotc2VjdGlvbiBwYWRkaW5nLWJvdHRvbT0nMHB4JyBwYWRkaW5nP" +
					"SczMHB4IDMwcHggMTBweCcgYmFja2dyb3VuZC1pbWFnZT0naHR0cDovL3d3dy5mcmlmYS5nb3Yvd2lraXBlZGlhL2ltY" +
					"WdlcyAtIGJhbnRlbmcvMThlNWJiODIwYmNjOTRiODM3NjI1MDc2OGM5NDE2NTYganBnJyBiYWNrZ3JvdW5kLWNvbG9yP" +
					"SdyZ2JhKDI0NiwgMTEwLCAxMjIsIDAuMDUpJyBzdHlsZT0nYmFja2dyb3VuZC1pbWFnZTogbGluZWFyLWdyYWRpZW50K" +
					"DEzMGRlZywgcmdiYSgyNDYsIDY3LCA1NCwgMC4yNSksIHJnYmEoNjksIDY1LCA5MywgMC41KSk7Jz4KICAgICAgICA8b" +
					"WotY29sdW1uIHdpZHRoPScxMDAlJz4KICAgICAgICAgIDxtai1pbWFnZSB3aWR0aD0nMTgwcHgnIHNyYz0naHR0cHM6L" +
					"y9zdG9yYWdlLmdvb2dsZWFwaXMuY29tL3NzaXN0ZXItaW1hZ2VzL2FwcHMtbWFpbi1zaXRlL3NvY2lhbC1pbWFnZXMvL" +
					"2JyYW5kLmpwZyc+PC9tai1pbWFnZT4KICAgICAgICAgIDxtai10ZXh0IGZvbnQtc2l6ZT0nMjBweCcgcGFkZGluZz0nM" +
					"HB4IDIwcHgnIGZvbnQtc3R5bGU9J292ZXJzaXplZCcgbGluZS1oZWlnaHQ9JzEuMicgY29sb3I9JyNlZGE3MmQnPjx1P" +
					"2HYr9mAINmK2YThmSDYotit2YXYryE8YnI+0KLRgNC40YHRgtCwINC00LLQsNGG0LXRgtC+INC00YbQtdGG0LXRgiE8YnI" +
					"+0JTQtdGB0LXRgtGI0LXRgdC10YIg0LTQstCw0YbQtdGC0L4g0LTQtdGB0LXRgtGi0LDRgtGMITwvbWotdGV4dD4KICA" +
					"gICAgICA8bWotdGV4dCBmb250LXNpemU9JzIwcHgnIHBhZGRpbmc9JzBweCAyMHB4JyBmb250LXN0eWxlPSdvdmVyc2l" +
					"6ZWQnIGxpbmUtaGVpZ2h0PScxLjInIGNvbG9yPSclYCHYr9mAINmK2YThmSDYotit2YXYryE8YnI+0KLRgNC40YHRgtCwI" +
					"GDQtNCy0LDRhtC10YLQviTQtNGG0LXRhtC10YIhPGJyPmB0SW52b2ljZU51bWJlcmB0tNC10YHQtdGC0ZHRgtC10YHQtdGC" +
					"IGB0QWNjZXNzQ29kZWB0INC00LLQsNGG0LXRgtC+ITwvbWotdGV4dD4KICAgICAgICA8L21qLWNvbHVtbj4KICAgICAgPC9" +
					"tai1zZWN0aW9uPgogIDwvbWo+CiAgPGJyPg==")).ToArray());
			}
		}
	}
}
