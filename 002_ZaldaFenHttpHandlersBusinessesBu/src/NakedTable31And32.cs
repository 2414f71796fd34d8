/*
 * Adds duplicate detection and batch operations to a generic table handler. NakedTable31 finds the
 * first string column whose getter is marked for duplicate detection and returns string[], then
 * groups rows by that column's text. It either shows a link to the duplicates or narrows the rows
 * to the first duplicate group. NakedTable32 adds a batch button panel and a client script through
 * the footer hooks. On POST it decodes the keys that script sends, passes them to
 * OnBatchOperation, and writes back the URL the browser navigates to.
 */
using HttpFramework.Html;
using System;
using System.Reflection;
using HttpFramework;
using System.Linq;
using Microsoft.AspNetCore.Http;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
	internal abstract class NakedTable31<T> : NakedTable30<T>
	{
		// When true, only the rows sharing the first duplicated value are shown
		[Attributes.InheritedProtoMember(215)]
		public bool ShowDuplicatesOnly;

		protected override void InnerGet3()
		{
			// Duplicate detection runs only when no search term is set.
			if (string.IsNullOrWhiteSpace(Term))
			{
				var columnWithDuplicationDetection = Columns
					.OfType<StringColumn>()
					.Where(x => x.GetMethod().GetCustomAttribute<DetectDuplicatesAttribute>() != null)
					.Where(x => x.GetMethod().ReturnType == typeof(string[]))
					.FirstOrDefault();

				if (columnWithDuplicationDetection != null)
				{
					EnsureCells(new[] { columnWithDuplicationDetection }, Rows);

					// Values are trimmed, and null or blank values are dropped. Only groups with
					// more than one row are kept, so "A", " A", "B" give one group "A" with two
					// rows.
					var duplicates = Rows
						.Select(x => new Tuple<string, T>(columnWithDuplicationDetection.GetRowValueAsPlainText(x)?.Trim(), x))
						.Where(x => !string.IsNullOrWhiteSpace(x.Item1))
						.GroupBy(x => x.Item1)
						.Where(x => x.Count() > 1)
						.ToArray();

					if (duplicates.Any())
					{
						if (ShowDuplicatesOnly)
						{
							columnWithDuplicationDetection.Highlight = true;

							var duplicate = duplicates.First();

							// With 10 rows and a first group of 3, excluded is 7 and Rows becomes
							// those 3 rows. Only the first group is shown even when several exist.
							var excluded = Rows.Length - duplicate.Count();

							Rows = duplicate.Select(x => x.Item2).ToArray();

							OnAfterHeader.Add(() => WriteCancelDuplicateNotice(excluded, duplicates.First().Key));
						}
						else
							OnAfterHeader.Add(WriteDuplicateNotice);
					}
				}
			}

			base.InnerGet3();
		}

		void WriteDuplicateNotice()
		{
			using (Div(@class: "bg-[ivory] p-4 border border-t-0 flex space-x-2 rtl:space-x-reverse"))
			{
				// A shallow copy lets the link carry the flipped flag without changing this
				// instance's state.
				var x1 = (NakedTable31<T>)MemberwiseClone();
				x1.ShowDuplicatesOnly = true;
				using (A(url: x1.ToUrl(), @class: "font-bold", style: "font-size: 12px"))
					Write(Strings.DuplicateEntries);
			}
		}

		void WriteCancelDuplicateNotice(int excluded, string duplicate)
		{
			using (Div(@class: "bg-[ivory] p-4 border border-t-0", style: "font-size: 12px"))
			{
				Write("&nbsp;&nbsp;");
				var x1 = (NakedTable31<T>)MemberwiseClone();
				x1.ShowDuplicatesOnly = false;
				using (A(url: x1.ToUrl(), @class: "font-bold"))
					Write("<b>Search result. &nbsp;&nbsp;</b>" + Strings.Undo);
			}
		}
	}

	internal abstract class NakedTable32<T> : NakedTable31<T>
	{
		public BatchOperationConfiguration BatchOperation;

		protected override void InnerGet3()
		{
			// The lambdas read BatchOperation when the hook runs, not when it is registered.
			OnBeforeFooter.Add(() => WriteBatchOperationPanel(BatchOperation));
			OnAfterFooter.Add(() => WriteAfterFooter(BatchOperation));

			base.InnerGet3();
		}

		void WriteBatchOperationPanel(BatchOperationConfiguration batchOperation)
		{
			if (batchOperation == null)
				return;

			using (Panel("p-6"))
			using (Div(style: "display: flex; align-items: center"))
			{
				var icon = "fa-arrow-alt-square-up";
				// The arrow icon points the other way for right-to-left languages.
				if (Languages.IsRightToLeft())
					icon = "fa-arrow-alt-square-down";

				I($"fas fa-fw {icon}", style: "transform: rotate(90deg); font-size: 32px; color: #2ca01c");
				Write("&nbsp;&nbsp;&nbsp;");

				var classButton = "btn btn-primary";
				if (batchOperation.IsDanger)
					classButton = "btn btn-danger";

				using (Button(@class: classButton, onclick: "customBatchOperation(this)"))
				using (Span(@class: "font-bold"))
					Write(batchOperation.Button);

				// Without a cancel handler, no cancel link is written. The using blocks still
				// close on return.
				if (batchOperation.CancelHandler == null)
					return;

				Write("&nbsp;&nbsp;");

				using (A(url: batchOperation.CancelHandler.ToUrl(), @class: "btn btn-default"))
				using (Span(@class: "font-bold"))
					Write(Strings.Cancel);
			}
		}

		void WriteAfterFooter(BatchOperationConfiguration batchOperation)
		{
			if (batchOperation != null)
			{
				// The script gathers the values of checked checkboxes named Item and posts them
				// comma-joined to the current URL. On status 200 it navigates to the response
				// text. Otherwise it removes the spinner and re-enables the button.
				using (Script())
					Write(@"function customBatchOperation(e) {
	try {
		e.disabled = true;
		e.innerHTML = e.innerHTML+'<i id=""fa-spinner"" class=""fas fa-spinner-third fa-spin mx-2""></i>';

		var keys = [];

		var items = document.getElementsByName('Item');
		for (i = 0; i < items.length; i++) {
			if (items[i].type == 'checkbox') {
				if (items[i].checked) {
					var key = items[i].value;
					keys.push(key);
				}
				items[i].disabled = true;
			}
		}

		var data = new FormData();
		data.append('BatchOperationItems', keys.join(','));

		var xhr = new XMLHttpRequest();
		xhr.onreadystatechange = function () {
        if (xhr.readyState === XMLHttpRequest.DONE) {
            if (xhr.status === 200) {
                window.location = xhr.responseText;
            }
            else {
                document.getElementById('fa-spinner').remove();
                e.removeAttribute('disabled');
            }
        }
    }
		xhr.open('POST', window.location.href);
		xhr.send(data);
	}
	catch (err) {
		alert(err.message);
	}
}
");
			}
		}

		protected sealed override async System.Threading.Tasks.Task InnerPost2()
		{
			// Only form posts with a non-blank BatchOperationItems value are handled as batch
			// operations. All other posts fall through to InnerPost3.
			if (Request.HasFormContentType)
			{
				var formCollection = await Request.ReadFormAsync();
				if (formCollection.ContainsKey("BatchOperationItems"))
				{
					var items = formCollection["BatchOperationItems"].ToString();

					if (!string.IsNullOrWhiteSpace(items))
					{
						// Each comma-separated key is decoded from base64. A part that is not
						// valid base64 makes FromBase64String throw.
						var result = OnBatchOperation(items.Split(',').Select(x => System.Convert.FromBase64String(x)).ToArray());

						// A null result sends the browser back to this table's own URL.
						if (result != null)
							Write(result.ToUrl());
						else
							Write(ToUrl());

						return;
					}
				}
			}

			await InnerPost3();
		}

		protected virtual System.Threading.Tasks.Task InnerPost3()
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual BusinessTemplate OnBatchOperation(byte[][] items)
		{
			return null;
		}

		/// <summary>
		/// Holds the button text, whether it uses the danger style, and an optional handler for the
		/// cancel link.
		/// </summary>
		public sealed class BatchOperationConfiguration
		{
			public string Button;
			public bool IsDanger;
			public BusinessTemplate CancelHandler;
		}
	}
}
