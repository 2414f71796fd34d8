/*
 * Renders a read-only HTML page for one record of type T, looked up in the business data by FileID
 * and Key. InnerGet2 redirects to the init handler when the record is missing. Otherwise it writes
 * a panel with a heading of action buttons and record navigation, a body filled by InnerGet3, an
 * optional attachments footer and an embedded script. With ContentOnly set, only InnerGet3's table
 * is written. Subclasses shape the page through the virtual hooks, and InnerGet3 walks T's public
 * fields by reflection, using GetTextValue to format cells of array fields.
 */
using System.Reflection;

using HttpFramework.Html;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Attributes;
using TwoAccountsWebdotNet.Model.Enums;

using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.Attachments;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// T is constrained to the model Object type, so the same reflection over typeof(T) drives both the
/// page title and the field table.
/// </summary>
internal abstract class NakedView<T> : BaseView where T : TwoAccountsWebdotNet.Model.Object
{
	#region Declarations

	/// <summary>
	/// An extra link button for the heading, shown only when GetCustomButton returns an instance;
	/// it is placed in its own cell after the email buttons.
	/// </summary>
	public sealed class CustomButton
	{
		/// <summary>
		/// Supplies the button's URL; its Referrer is overwritten with this view's URL before
		/// rendering.
		/// </summary>
		public BusinessTemplate HttpHandler;
		public string Name;
	}

	#endregion

	#region Private functions

	/// <summary>
	/// Builds the title from the localized type name, the record's name and the localized view
	/// word, joined by an em dash. For a named record called "Item A" of a type localized as
	/// "Customer", this gives "Customer — Item A — View".
	/// </summary>
	internal override string GetTitle()
	{
		#region Language

		string name = Strings.GetPropertyValue(typeof(T).Name);

		#endregion

		#region Breadcrumbs

		var breadcrumbs = new List<string>();

		breadcrumbs.Add(name);

		// Null when the file or the record cannot be found, in which case the title has only the
		// type name and the view word.
		T? t = ApplicationData.Get(this.FileID)?.SingleOrDefault<T>(this.Key);

		if (t is NamedObject)
		{
			// The cast goes through object because T is not statically a NamedObject. The name is
			// skipped when the key equals the type's reserved GUID from GetGuidByType.
			if (((NamedObject)(object)t).Key != TwoAccountsWebdotNet.Model.Object.GetGuidByType(t.GetType()))
				breadcrumbs.Add(((NamedObject)(object)t).GetName());
		}

		breadcrumbs.Add(Strings.View);

		#endregion

		// Blank parts are dropped, so an empty translation or name leaves no doubled separator.
		return string.Join(" — ", breadcrumbs.Where(x => !string.IsNullOrWhiteSpace(x)));
	}

	#endregion

	#region Protected functions

	/// <summary>
	/// Hook for an extra heading button; null hides it and leaves the email-button cell without its
	/// right border.
	/// </summary>
	protected virtual CustomButton? GetCustomButton()
	{
		return null;
	}

	/// <summary>
	/// Hook for the edit form. When it is non-null, the Edit, In-line edit, History and Clone
	/// buttons appear. The returned instance is mutated during rendering: its Referrer is set
	/// first, then its Key moves to Clone.
	/// </summary>
	protected virtual Form? GetEditHandler()
	{
		return null;
	}

	/// <summary>
	/// Hook that turns on the attachments footer with its list, remove buttons and upload control.
	/// </summary>
	protected virtual bool CanHaveAttachments()
	{
		return false;
	}

	/// <summary>
	/// Hook for the Copy to dropdown. Only the Supplier and Customer types produce menu entries;
	/// any other type in the array adds nothing.
	/// </summary>
	protected virtual Type[]? GetCopyToOptions()
	{
		return null;
	}

	#endregion

	#region Internal functions

	/// <summary>
	/// Writes fixed text only; the actual page markup comes from InnerGet2.
	/// </summary>
	internal override void GetHtml()
	{
		Write("Not implemented yet");
	}

	#endregion

	#region Overrides

	/// <summary>
	/// Order matters here: the record is checked first, the referrer URL is captured before any
	/// handler is mutated, and the panel heading, body and footer are written in page order,
	/// followed by the embedded script.
	/// </summary>
	protected override void InnerGet2()
	{
		T? o = ApplicationData.Get(this.FileID)?.SingleOrDefault<T>(this.Key);

		// A missing record sends the browser to the init handler for the same file instead of
		// rendering an empty view.
		if (o == null)
		{
			Response.Redirect(new TwoAccountsInit() { FileID = this.FileID }.ToUrl());
			return;
		}

		// This view's own URL, passed as Referrer to the edit, history, copy-to and custom forms
		// so they return here.
		string referrer = this.ToUrl();

		#region Language

		string name = Strings.GetPropertyValue(typeof(T).Name);

		// Content-only requests get just the field table, with no panel, buttons, navigation or
		// scripts.
		if (ContentOnly == true)
		{
			InnerGet3(o, name);
			return;
		}

		#endregion

		#region Panel

		using (Div(@class: "panel panel-default"))
		{
			#region Panel heading

			using (Div(@class: "box-shadow-inset panel-heading print:hidden"))
			{
				using (Div(@class: "flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
				{
					string _name = Strings.GetPropertyValue(typeof(T).Name);

					using (Header())
					{
						Write(_name);
					}
				}

				Hr(style: "margin-bottom: 15px;", @class: "print:hidden");

				using (Table(style: "border-collapse: separate; width: 100%"))
				using (Tr())
				{
					// A 1px width with nowrap shrinks the cell to the width of its buttons.
					var style = "border-right: 1px solid #ddd; padding-right: 5px; width: 1px; white-space: nowrap";

					using (var td = Td(style: style))
					{
						#region Edit

						var handler = GetEditHandler();

						if (handler != null)
						{
							#region Edit button

							// Set before both the Edit and In-line edit URLs are built, so both
							// return to this view.
							handler.Referrer = referrer;

							using (A(handler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
							{
								Write(Strings.Edit);
							}

							#endregion

							#region In-line edit

							var inLineEditText = Strings.InLineEdit;

							// Appended into onMyFrameLoad. It adds the in-line edit label to the
							// heading text of the form loaded in the iframe and makes that
							// heading's second child transparent.
							var js = "iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText = iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText + \" \u2060— " + inLineEditText + "\"; iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[1].style.color = 'transparent' ;";

							// showModal and hideModal toggle the modal with jQuery fadeToggle. On
							// frame load the script removes print:hidden elements and Delete links
							// (matched by their visible labels) from the framed form and blocks
							// its context menu. It also hides the Copy to buttons, the navigation
							// buttons (border-start-none) and the attachment rows on this page;
							// hideModal shows them again.
							Write("<style> #modalEdit { position: fixed; left: 10%; top: 10%; height: 530px; width: 80%; background-color: white; display: none; border: solid; border-width: 10px; border-radius: 12px; border-color: #484578a3; } .close { position: absolute; right: 15px; top: 0px; background-color: white; border-radius: 50%; border: 1px solid black; text-align: center; } iframe { width: 100%; height: 100%; } </style> <script> function showModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); } function hideModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'block' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'block' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'block' }); } function onMyFrameLoad() { var iframeEdit = document.getElementById('myIFrame'); var iframeEditHtml = iframeEdit.contentDocument || iframeEdit.contentWindow.document; /* inLine html */ Array.from(iframeEditHtml.getElementsByClassName('print:hidden')).forEach( function(element, index, array) { element.remove() } );" + js + "; /* dlt btn */ Array.from(iframeEditHtml.getElementsByTagName('a')).forEach(function (element, index, array) { if (element.innerText== 'Delete' || element.innerText== 'মুছুন') { element.remove()} }); window.frames['myIFrame'].contentDocument.oncontextmenu = function(){ return false; }; Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'none' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'none' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'none' }); } </script>");

							// The inline functions use $ only when a click or frame load calls
							// them, so loading jQuery after their definition still works.
							Script("resources/jquery/jquery-1-8-2-min.js");

							// The iframe's name matches the target of the In-line edit link below,
							// so the edit form opens inside the modal rather than replacing the
							// page.
							Write("<div id=\"modalEdit\"> <div class=\"close\" onClick=\"hideModal()\">&times;</div> <iframe name=\"modal_Edit\" src=\"\" onload=\"onMyFrameLoad(this)\" id=\"myIFrame\"></iframe> </div>");

							var inLineEditLink = "<a href=\"" + handler.ToUrl() + "\" class=\"btn btn-sm btn-default\" style=\"font-weight: bold;margin-right: 5px;\" target=\"modal_Edit\" onclick=\"showModal()\">" + Strings.InLineEdit + "</a>";

							Write(inLineEditLink);

							#endregion

							#region History button

							// History is keyed by this record and returns to this view.
							string historyUrl = new History() { FileID = this.FileID, Object = this.Key, Referrer = referrer }.ToUrl();

							using (A(historyUrl, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
							{
								Write(Strings.History);
							}

							#endregion

							#region Clone button

							// Must run after the Edit URLs are built because it rewrites the same
							// handler. Moving Key into Clone and clearing Key opens the form as a
							// new record prefilled from this one, and Referrer is set to the page
							// that opened this view.
							if (handler != null)
							{
								handler.Clone = handler.Key;
								handler.Key = null;
								handler.Referrer = this.Referrer;

								string url = handler.ToUrl();

								using (A(url, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
								{
									Write(Strings.Clone);
								}
							}

							#endregion
						}

						#endregion

						#region New dropdown

						// Copy to is shown only for a non-empty array of options.
						var copyToOptions = this.GetCopyToOptions();

						if (copyToOptions != null && copyToOptions.Length > 0)
						{
							using (Div(@class: "btn-group"))
							{
								using (Button(@class: "btn btn-default dropdown-toggle btn-sm", style: "font-weight: bold; margin-right: 5px", data: ["toggle=dropdown"]))
								{
									Write(Strings.CopyTo);

									using (Span(@class: "caret", style: "margin-left: 5px")) { }
								}

								using (Ul(@class: "dropdown-menu"))
								{
									foreach (var option in copyToOptions)
									{
										// Options are matched by exact type; Source carries this
										// record's key so the new supplier or customer form can
										// start from it.
										if (option == typeof(TwoAccountsWebdotNet.Model.Supplier))
										{
											using (Li())
											using (A(new SupplierForm() { FileID = this.FileID, Source = this.Key, Referrer = referrer }.ToUrl()))
											{
												Write(Strings.NewSupplier);
											}
										}

										if (option == typeof(TwoAccountsWebdotNet.Model.Customer))
										{
											using (Li())
											using (A(new CustomerForm() { FileID = this.FileID, Source = this.Key, Referrer = referrer }.ToUrl()))
											{
												Write(Strings.NewCustomer);
											}
										}
									}
								}
							}
						}

						#endregion
					}

					#region Custom button

					// The custom button is fetched before the email cell so that cell's border can
					// be adjusted when the button exists.
					var button = GetCustomButton();

					var tdStyle = "border-left: 0px solid #fff; padding-right: 0px; padding-left: 0px; width: 1px; white-space: nowrap";

					if (button != null) tdStyle += "; border-right: 0px solid #ddd";

					using (Td(style: tdStyle))
					{
						// Email buttons are always rendered, using the localized type name for
						// both text arguments and this record's key.
						this.PrintEmailButtons(name, name, null, null, this.Key);
					}

					if (button != null)
					{
						using (Td(style: "border-left: 0px solid #fff; padding-left: 0px; width: 1px; white-space: nowrap"))
						{
							// Points the custom handler back to this view before its URL is built.
							if (button.HttpHandler is BusinessTemplate) button.HttpHandler.Referrer = referrer;

							using (A(button.HttpHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
							{
								Write(button.Name);
							}
						}
					}

					#endregion

					using (Td(style: "padding-left: 10px; text-align: right; white-space: nowrap"))
					{
						// Navigation appears only when the position, the maximum position and the
						// referrer are all supplied.
						if (this.Position != null && this.MaxPosition != null && this.Referrer != null)
						{
							#region Styles

							// The start and end border rules are swapped for right-to-left
							// languages so the paired buttons join on the correct side.
							using (Style())
							{
								if (!Languages.IsRightToLeft())
								{
									Write(@".border-start-none { border-left: none; border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
									Write(@".border-end-none { border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
								}
								else
								{
									Write(@".border-start-none { border-right: none; border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
									Write(@".border-end-none { border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
								}
							}

							#endregion

							string? current = this.Referrer;

							if (!string.IsNullOrWhiteSpace(current))
							{
								// Splits the referrer into a handler name and its serialized
								// state. For "/Suppliers?FileID=x&Array=abc&y=1", the path before
								// "?" minus its first character gives "Suppliers", and the text
								// after "&Array=" up to the next "&" gives "abc".
								string handlerName = current.Split('?')[0].Substring(1);
								string parameter = current.Split("&Array=")[1].Split("&")[0];

								// The handler name is resolved to a type in this assembly; the
								// state is then deserialized into that type.
								if (Assembly.ContainsHttpHandler(handlerName))
								{
									var ht = Assembly.GetHttpHandlerType(handlerName);

									if (ht != null)
									{
										// A Table referrer uses one-based positions. The same
										// instance is reused, with Redirect changed before each
										// ToUrl call so every link keeps its own target.
										var table = HttpFramework.Serialization.Deserialize2(ht, parameter) as Table;

										if (table != null)
										{
											#region Tables

											// With Position 3 and MaxPosition 10, the links go to
											// 1, 2, 4 and 10 and the label reads "3 / 10". First
											// and previous are disabled at position 1 or below;
											// next and last are disabled once Position reaches
											// MaxPosition.
											table.Redirect = 1;

											using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position.Value <= 1 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
											{
												I("fas fa-step-backward");
											}

											table.Redirect = this.Position.Value - 1;

											using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position.Value <= 1 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
											{
												I("fas fa-backward");
											}

											using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
											{
												Write(this.Position.Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture) + " / " + this.MaxPosition.Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture));
											}

											table.Redirect = this.Position.Value + 1;

											using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
											{
												I("fas fa-forward");
											}

											table.Redirect = this.MaxPosition;

											using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
											{
												I("fas fa-step-forward");
											}

											#endregion
										}
										else if (ht.GetField("Redirect") != null)
										{
											var businessTemplate = HttpFramework.Serialization.Deserialize2(ht, parameter) as BusinessTemplate;

											if (businessTemplate != null)
											{
												#region Business templates

												var accessor = FastMember.ObjectAccessor.Create(businessTemplate);

												// With Position 2 and MaxPosition 9, the links go to
												// 0, 1, 3 and 9, and the label adds one to both
												// values to read "3 / 10". First and previous are
												// disabled at position 0 or below.
												accessor["Redirect"] = 0;

												using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position <= 0 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
												{
													I("fas fa-step-backward");
												}

												accessor["Redirect"] = this.Position - 1;

												using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position <= 0 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
												{
													I("fas fa-backward");
												}

												using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
												{
													Write((this.Position + 1).Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture) + " / " + (this.MaxPosition + 1).Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture));
												}

												accessor["Redirect"] = this.Position + 1;

												using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
												{
													I("fas fa-forward");
												}

												accessor["Redirect"] = this.MaxPosition;

												using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
												{
													I("fas fa-step-forward");
												}

												#endregion
											}
										}
									}
								}
							}
						}
					}
				}
			}

			#endregion

			#region Panel body

			// The panel body holds the record table; the classes add light, dark and print
			// variants.
			using (var shadowInset = Div(@class: string.Join(" ", new[]
				{
					"p-8 shadow-inner bg-neutral-100 border border-neutral-200 border-b-0",
					"dark:shadow-none dark:border-slate-700 dark:bg-slate-800",
					"print:shadow-none print:p-0 print:border-0",
				})))
			{
				// The printable-content wrapper floats left and uses min-width max-content so wide
				// tables scroll instead of wrapping.
				using (Div(id: "printable-content", @class: "border shadow rounded-lg bg-white float-left p-8 print:shadow-none print:border-0", style: "overflow: overlay; width: -webkit-fill-available; width: -moz-available; width: -ms-available; width: -o-available;min-width: max-content; font-size: 12px"))
				{
					InnerGet3(o, name);
				}

				// Clears the float so the panel body encloses the record table.
				using (Div(style: "clear: both")) { }
			}

			Script("resources/jquery/jquery-1-8-2-min.js");

			// Inline CSS lays out the attachment buttons. The .btn-file rules stretch an invisible
			// file input over its span, so clicking the visible label opens the file picker.
			if (this.CanHaveAttachments())
			{
				using (Style())
				{
					Write(@"#attachments div.btn-group { margin-left: 0px; margin-right: 10px; margin-top: 2px; margin-bottom: 2px }");
					Write(@"#attachments img { margin-top: -1px; margin-left: 10px }");
					Write(@".btn-file { position: relative; overflow: hidden; }");
					Write(@".btn-file input[type=file] { position: absolute; top: 0; right: 0; min-width: 100%; min-height: 100%; font-size: 100px; text-align: right; filter: alpha(opacity=0); opacity: 0; outline: none; background: white; cursor: inherit; display: block; }");
				}

				using (Div(@class: "panel-footer print:hidden"))
				using (Table(style: "border-collapse: separate"))
				using (Tr())
				{
					// Delete and create rights are checked against this view's namespace, so each
					// subclass's namespace decides the permissions.
					var permissions = this.GetCurrentUserPermissions(FileID);

					#region Image

					using (Td(style: "padding-right: 10px"))
					{
						I("fas fa-paperclip", style: "font-size: 16px; color: #ccc");
					}

					#endregion

					#region Attachments

					using (Td(style: "border-right: 1px solid #ddd; padding-right: 5px"))
					using (Div(id: "attachments", @class: "btn-toolbar"))
					{
						// Lists this record's attachments by Object key, sorted by name; each gets
						// a view button with its HTML-encoded name.
						foreach (var attachment in ApplicationData.Get(FileID).OfType<Attachment>().Where(x => x.Object == Key).OrderBy(x => x.Name))
						{
							using (Div(@class: "btn-group btn-group-xs"))
							{
								using (Button(null, null, "btn btn-default x-btn-view-attachment", null, null, null, null, null, new ViewAttachment() { FileID = FileID, Key = attachment.Key }.ToUrl(), attachment.Key.ToString()))
								{
									Write(System.Net.WebUtility.HtmlEncode(attachment.Name));
								}

								// Without delete rights a disabled placeholder keeps the same
								// button layout.
								if (!permissions.CanDelete(this.GetType().Namespace))
								{
									using (Button(@class: "btn btn-default disabled"))
									{
										Write("&times;");
									}
								}
								else
								{
									using (Button(null, null, "btn btn-default x-btn-remove-attachment", null, null, null, null, null, new RemoveAttachment() { FileID = FileID, Key = attachment.Key }.ToUrl(), null))
									{
										Write("&times;");
									}
								}
							}
						}
					}

					#endregion

					#region New attachment

					using (Td(style: "border-left: 1px solid #fff; padding-left: 10px"))
					{
						// Without create rights the upload label is shown disabled and no file
						// input is rendered.
						if (!permissions.CanCreate(GetType().Namespace))
						{
							using (Span(@class: "btn btn-default btn-sm disabled", style: "font-weight: bold"))
							{
								Write($"{Strings.NewAttachment}&nbsp;…");
							}
						}
						else
						{
							using (Span(@class: "btn btn-default btn-sm btn-file", style: "font-weight: bold"))
							{
								Write($"{Strings.NewAttachment}&nbsp;…");

								// The NewAttachment URL, with Source set to this record, travels
								// in the input's data attributes for the upload.
								InputFile(id: "fileupload", data: [Tuple.Create("url", new NewAttachment() { FileID = FileID, Source = this.Key }.ToUrl())]);
							}
						}
					}

					#endregion
				}
			}

			#endregion
		}

		#endregion

		#region Functions

		// Embeds a script stored as a manifest resource named after the View type's full name plus
		// ".js". The resource name is based on View, not on the subclass, and nothing is written
		// when it is absent.
		using (Script(false))
		{
			Type type = typeof(View);

			using var stream = type.Assembly.GetManifestResourceStream(type.FullName + ".js");

			if (stream != null)
			{
				using var reader = new StreamReader(stream);
				Write(reader.ReadToEnd());
			}
		}

		#endregion
	}

	/// <summary>
	/// Writes a two-column table with the name as a large heading followed by one row per non-empty
	/// field. Subclasses can override it to replace the body, and it is also the whole output in
	/// content-only mode.
	/// </summary>
	protected virtual void InnerGet3(T o, string name)
	{
		#region Table

		using (Table(style: "padding: 30px"))
		{
			#region Name

			using (THead())
			using (Tr())
			{
				using (Td(style: "font-weight: bold; font-size: 32px; padding-bottom: 20px", colspan: 2))
				{
					Write(name);
				}
			}

			#endregion

			#region Fields and values

			using (TBody())
			{
				#region Custom fields

				// Custom field definitions that apply to T, keyed by their Key, are used to look
				// up values stored in Dictionary<Guid, string> fields.
				var customFieldDefinitions = ApplicationData.Get(FileID)
					.OfType<CustomField>()
					.Where(x => x.Contains(typeof(T)))
					.ToDictionary(x => x.Key);

				// The typed custom field list for T, used when the field holds a CustomFields
				// object.
				var customFields = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).GetCustomFields(typeof(T));

				#endregion

				// OrderBy on a bool is stable and sorts false first, so a field named CustomFields
				// moves to the end while the others keep reflection order.
				foreach (var fieldInfo in typeof(T).GetFields().OrderBy(x => x.Name == "CustomFields"))
				{
					if (fieldInfo.Name == "Key") continue;
					if (fieldInfo.Name == "Timestamp") continue;
					if (fieldInfo.Name.StartsWith("Obsolete_")) continue;
					if (fieldInfo.Name.StartsWith("StartingBalance")) continue;
					// Key, Timestamp, obsolete, starting-balance and [Hidden] fields are never
					// shown.
					if (fieldInfo.GetCustomAttribute<HiddenAttribute>() != null) continue;

					var value = fieldInfo.GetValue(o);

					if (value == null) continue;

					if (value is Dictionary<Guid, string> customFieldValues)
					{
						#region Custom field dictionaries

						// The Custom fields heading is written only if at least one stored value
						// matches a known definition and is not blank. Values with no definition
						// for T are ignored.
						if (customFieldValues.Any(x => customFieldDefinitions.ContainsKey(x.Key) && !string.IsNullOrWhiteSpace(x.Value)))
						{
							using (Tr())
							using (Td(style: "padding: 5px; padding-left: 0px; padding-top: 20px; font-weight: bold", colspan: 2))
							{
								Write(Strings.CustomFields);
							}

							// Rows follow the definitions' Position and then Name, not the
							// dictionary's order.
							foreach (var customFieldDefinition in customFieldDefinitions.Values.OrderBy(x => x.Position).ThenBy(x => x.Name))
							{
								if (customFieldValues.ContainsKey(customFieldDefinition.Key))
								{
									var customFieldValue = customFieldValues[customFieldDefinition.Key];

									if (!string.IsNullOrWhiteSpace(customFieldValue))
									{
										using (Tr())
										{
											using (Td(style: "padding: 5px; padding-left: 0px; white-space: nowrap; width: 1px; padding-right: 20px"))
											{
												Write(System.Net.WebUtility.HtmlEncode(customFieldDefinition.Name));
											}

											using (Td(style: "padding: 5px"))
											{
												// Dates must match "yyyy-M-d", so single-digit
												// months and days are accepted, and are shown as
												// short dates in the current culture. Values that
												// fail to parse as a date or number fall through to
												// plain text.
												if (customFieldDefinition.Type == CustomFieldStyle.Date && DateTime.TryParseExact(customFieldValue, "yyyy-M-d", null, System.Globalization.DateTimeStyles.None, out DateTime customFieldValueAsDateTime))
												{
													Write(customFieldValueAsDateTime.ToShortDateString());
												}
												else if (customFieldDefinition.Type == CustomFieldStyle.Number && decimal.TryParse(customFieldValue, out decimal customFieldValueAsDecimal))
												{
													Write(customFieldValueAsDecimal.ToNumberString());
												}
												else
												{
													// Encoding runs before "\n" becomes "<br />", so
													// line breaks survive as markup while the text
													// itself stays escaped; "\r" is dropped first so
													// CRLF gives a single break.
													Write(System.Net.WebUtility.HtmlEncode(customFieldValue.Replace("\r", string.Empty)).Replace("\n", "<br />"));
												}
											}
										}
									}
								}
							}
						}

						#endregion
					}
					else if (value is CustomFields)
					{
						#region Custom fields

						// Despite its name, true here means the heading is still pending. It turns
						// false after the first printed value, so the heading appears once and
						// only above actual values.
						var at_least_one_custom_field_has_been_printed = true;

						// Only definitions flagged DisplayOnView are printed, and null values are
						// skipped.
						foreach (var customField in customFields.Where(x => x.DisplayOnView))
						{
							var customFieldValue = ((CustomFields)value).GetValue(customField);

							if (customFieldValue != null)
							{
								if (at_least_one_custom_field_has_been_printed)
								{
									using (Tr())
									using (Td(style: "padding: 5px; padding-left: 0px; padding-top: 20px; font-weight: bold", colspan: 2))
									{
										Write(Strings.CustomFields);
									}

									at_least_one_custom_field_has_been_printed = false;
								}

								using (Tr())
								{
									using (Td(style: "padding: 5px; padding-left: 0px; white-space: nowrap; width: 1px; padding-right: 20px"))
									{
										Write(System.Net.WebUtility.HtmlEncode(customField.Name));
									}

									using (Td(style: "padding: 5px"))
									{
										// Values of any type not handled below leave the value
										// cell empty.
										if (customFieldValue is DateTime)
										{
											Write(((DateTime)customFieldValue).ToShortDateString());
										}
										else if (customFieldValue is decimal)
										{
											Write(((decimal)customFieldValue).ToNumberString());
										}
										else if (customFieldValue is string customFieldValueAsString)
										{
											Write(System.Net.WebUtility.HtmlEncode(customFieldValueAsString.Replace("\r", string.Empty)).Replace("\n", "<br />"));
										}
										else if (customFieldValue is bool)
										{
											if ((bool)customFieldValue)
											{
												Write(Strings.Yes);
											}
											else
											{
												// False is shown as "-" rather than omitted, because
												// the row has already started.
												Write("-");
											}
										}
										else if (customFieldValue is string[] array)
										{
											Write(System.Net.WebUtility.HtmlEncode(string.Join(", ", array)));
										}
									}
								}
							}
						}

						#endregion
					}
					else if (value is Array array)
					{
						#region Array

						// Each array field gets a bold heading and a nested bordered table with
						// one column per element field, excluding obsolete ones. An empty array
						// prints only the header row.
						using (Tr())
						{
							using (Td(style: "padding: 5px; padding-left: 0px; padding-top: 20px; font-weight: bold", colspan: 2))
							{
								Write(Strings.GetPropertyValue(fieldInfo.Name));
							}
						}

						using (Tr())
						using (Td(colspan: 2))
						{
							var count = array.Length;
							var fieldInfos = array.GetType().GetElementType().GetFields().Where(x => !x.Name.StartsWith("Obsolete_")).ToArray();

							using (Table(style: "border-collapse: collapse"))
							{
								using (Tr())
								{
									foreach (var fi in fieldInfos)
									{
										using (Th(style: "border: 1px solid #000; padding: 5px; font-weight: bold"))
										{
											Write(Strings.GetPropertyValue(fi.Name));
										}
									}
								}

								for (int i = 0; i < count; i++)
								{
									var element = array.GetValue(i);

									using (Tr())
									{
										foreach (var fi in fieldInfos)
										{
											using (Td(style: "border: 1px solid #000; padding: 5px"))
											{
												var fiValue = fi.GetValue(element);
												// Cells go through GetTextValue, so zero, false,
												// null and blank values print as empty cells and
												// GUIDs show the referenced object's name.
												Write(System.Net.WebUtility.HtmlEncode(this.GetTextValue(fiValue)));
											}
										}
									}
								}
							}
						}
						#endregion
					}
					else if ((!(value is int) || ((int)value) != 0) &&
							 (!(value is bool) || ((bool)value) != false))
					{
						if ((value is decimal && ((decimal)value) == 0)) continue;

						var valueToPrint = value.ToString();

						// A GUID is replaced by the name of the matching named object. When none
						// is found, the GUID's own text is printed.
						if (value is Guid)
						{
							var named = ApplicationData.Get(FileID).SingleOrDefault<NamedObject>((Guid)value);

							if (named != null) valueToPrint = named.GetName();
						}

						// A true bool prints the localized marked text instead of "True".
						if (value is bool) valueToPrint = Strings.HasBeenMarked;

						if (!string.IsNullOrWhiteSpace(valueToPrint))
						{
							using (Tr())
							{
								using (Td(style: "padding: 5px; padding-left: 0px; white-space: nowrap; width: 1px; padding-right: 20px; font-weight: bold"))
								{
									Write(Strings.GetPropertyValue(fieldInfo.Name));
								}

								using (Td(style: "padding: 5px"))
								{
									Write(System.Net.WebUtility.HtmlEncode(valueToPrint.Replace("\r", string.Empty)).Replace("\n", "<br />"));
								}
							}
						}
					}
				}

				// CustomerDashboard records also get a link that opens the dashboard summary in a
				// new tab, keyed by this record and file.
				if (typeof(T) == typeof(TwoAccountsWebdotNet.Model.CustomerDashboard))
				{
					using (Tr())
					using (Td(style: "padding-top: 20px", colspan: 2))
					{
						var url = new HttpHandlers.CustomerDashboard.Summary.CustomerDashboard() { CustomerDashboard = this.Key, Business = this.FileID }.ToUrl();

						using (A(url, style: "font-weight: bold", target: "_blank"))
						{
							Write("Go to Customer Dashboard");
						}
					}
				}
			}

			#endregion
		}
		#endregion
	}

	#region Shared functions

	/// <summary>
	/// Formats one array cell with the same empty-value rules as the scalar rows, returning null
	/// for null, zero int, false bool, zero decimal and blank text. Unlike the scalar rows, a true
	/// bool comes back as its ToString text rather than the marked label.
	/// </summary>
	private string? GetTextValue(object? value)
	{
		if (value == null) return null;
		if ((value is int) && ((int)value) == 0) return null;
		if ((value is bool) && ((bool)value) == false) return null;
		if ((value is decimal && ((decimal)value) == 0)) return null;

		var valueAsString = value.ToString();

		if (value is Guid)
		{
			// Resolves a GUID to the name of a matching named object in the same file, keeping the
			// GUID's text otherwise.
			var named = ApplicationData.Get(FileID).SingleOrDefault<NamedObject>((Guid)value);

			if (named != null) valueAsString = named.GetName();
		}

		if (string.IsNullOrWhiteSpace(valueAsString)) return null;

		return valueAsString;
	}

	#endregion

	#endregion
}
