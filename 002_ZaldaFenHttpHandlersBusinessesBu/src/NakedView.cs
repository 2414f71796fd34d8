/*
 * Renders a read-only detail page for one stored record of type T. InnerGet2 looks the record up
 * by FileID and Key and redirects to the file's start page when it is missing. Otherwise it builds
 * a toolbar (edit, inline edit in a modal iframe, history, clone, copy-to, e-mail, an optional
 * custom button, and first/previous/next/last navigation), then the record body from InnerGet3,
 * then an optional attachments footer, and last an embedded script. Subclasses shape the page
 * through the virtual hooks GetEditHandler, GetCopyToOptions, GetCustomButton and
 * CanHaveAttachments, or by overriding InnerGet3. InnerGet3 and GetTextValue walk T's public
 * fields by reflection and share the same rules for skipping empty values and resolving Guid
 * references to names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using HttpFramework;
using HttpFramework.Html;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet.Model.Attributes;
using LanlaToWebdotNet.Model.Enums;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.Attachments;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
	/// <summary>
	/// T must derive from Model.Object so that SingleOrDefault&lt;T&gt;(Key) can find the record in
	/// the file's data. Every hook defaults to "off", so a bare subclass shows only the title, the
	/// history-free toolbar, the e-mail buttons and the body.
	/// </summary>
	internal abstract class NakedView<T> : BaseView
		where T : LanlaToWebdotNet.Model.Object
	{
		/// <summary>
		/// Pairs a target handler with the label of one extra toolbar link, which is drawn in its
		/// own cell after the e-mail buttons.
		/// </summary>
		public sealed class CustomButton
		{
			/// <summary>
			/// Before the link is built, InnerGet2 sets this handler's Referrer to the current
			/// view's URL, so the target can link back to this page.
			/// </summary>
			public BusinessTemplate HttpHandler;
			public string Name;
		}

		#region Methods
		
		/// <summary>
		/// Builds the browser title from non-blank parts joined by an em dash, for example
		/// "Customer — Acme Ltd — View". The middle part appears only for named records.
		/// </summary>
		internal override string GetTitle()
		{
			var objTitle = Strings.GetPropertyValue(typeof(T).Name);
			var items =
				new List<string>();

			items.Add(objTitle);

			// The "as NamedObject" cast yields null for records that are not named objects, and
			// "?." yields null when the file is absent; in both cases only the type label and
			// "View" remain.
			var o = ApplicationData.Get(FileID)?.SingleOrDefault<T>(Key) as NamedObject;

			// A record whose Key equals the Guid that GetGuidByType returns for its own type gets
			// no name part in the title.
			if (o != null && o.Key != LanlaToWebdotNet.Model.Object.GetGuidByType(o.GetType()))
				items.Add(o.GetName());

			items.Add(Strings.View);

			return string.Join(" — ", items.Where(x => !string.IsNullOrWhiteSpace(x)));
		}

		/// <summary>
		/// Returning null leaves out the custom-button cell entirely and leaves the e-mail cell
		/// without its extra border style.
		/// </summary>
		protected virtual CustomButton GetCustomButton()
		{
			return null;
		}

		/// <summary>
		/// Returning null hides Edit, Inline edit, History and Clone together, because all four are
		/// drawn inside the same null check.
		/// </summary>
		protected virtual Form GetEditHandler()
		{
			return null;
		}

		/// <summary>
		/// Only when this returns true does InnerGet2 draw the attachments footer with its upload
		/// control and per-attachment view/remove buttons.
		/// </summary>
		protected virtual bool CanHaveAttachments()
		{
			return false;
		}

		/// <summary>
		/// Null or an empty array hides the Copy to dropdown. Only typeof(Supplier) and
		/// typeof(Customer) produce menu entries; any other type in the array is silently ignored.
		/// </summary>
		protected virtual Type[] GetCopyToOptions()
		{
			return null;
		}

		internal override void GetHtml()
		{
			Write("Not implemented yet");
		}

		/// <summary>
		/// The main render path. Every link it builds is a handler object whose ToUrl is called
		/// right after its properties are set. Because several links reuse one object with changed
		/// properties, the order of these statements matters.
		/// </summary>
		protected override void InnerGet2()
		{
			var o = ApplicationData.Get(FileID)?.SingleOrDefault<T>(Key);

			// A stale or deleted Key sends the user to the file's start page; the return also
			// skips the trailing script block.
			if (o == null)
			{
				Response.Redirect(new LanlaToInit { FileID = FileID }.ToUrl());
				return;
			}

			// The URL of this view is passed as Referrer to Edit, History, Copy to and the custom
			// button, so those pages can return here. Clone uses the incoming Referrer instead.
			var referrer = ToUrl();
			var objTitle = Strings.GetPropertyValue(typeof(T).Name);

			// In content-only mode there is no toolbar, no wrapper and no attachments footer, but
			// the embedded script at the end is still written.
			if (ContentOnly == true)
			{
				InnerGet3(o, objTitle);
			}
			else
			{
				using (Div(null, null, null, null, null, null, "panel panel-default", null))
				{
                    using (Div(null, null, null, null, null, null, "box-shadow-inset panel-heading print:hidden")) 
					{
						using (Table(null, null, "border-collapse: separate; width: 100%", null, null))
						{
							using (Tr())
							{
	
								// A 1px width combined with nowrap makes the cell shrink to its
								// content, leaving the rest of the row to the navigation cell.
								using (Td(null, null, null, null, null, null, "width: 1px; white-space: nowrap; ; padding-right: 10px"))
								{
									var header = Strings.GetPropertyValue(typeof(T).Name);

									using (Header())
									{
										Write(header);
									}
								}
								
								using (Td(null, null, null, null, null, null, "border-right: 1px solid #ddd; padding-right: 5px; width: 1px; white-space: nowrap"))
								{
									// The same handler instance serves Edit, Inline edit and then
									// Clone. Clone mutates it, so it must come last.
									var editHandler = GetEditHandler();

									if (editHandler != null)
									{
										editHandler.Referrer = referrer;

										using (A(editHandler.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold; margin-right: 5px"))
										{
											Write(Strings.Edit);
										}
                                        // The $$ raw string makes single braces literal CSS/JS and
                                        // only the double-braced Strings.InLineEdit interpolated.
                                        // The script fades the #modalEdit box in and out. When the
                                        // framed edit form loads, it removes the form's
                                        // print:hidden parts and its Delete links, appends the
                                        // inline-edit label to its title, and blocks its context
                                        // menu. It also hides, in the outer page, the copy-to
                                        // buttons matched by their localized text, the
                                        // border-start-none parents and the attachment row;
                                        // hideModal shows those again. The contentDocument access
                                        // only works when the framed page has the same origin.
                                        Write($$"""<style> #modalEdit { position: fixed; left: 10%; top: 10%; height: 530px; width: 80%; background-color: white; display: none; border: solid; border-width: 10px; border-radius: 12px; border-color: #484578a3; } .close { position: absolute; right: 15px; top: 0px; background-color: white; border-radius: 50%; border: 1px solid black; text-align: center; } iframe { width: 100%; height: 100%; } </style> <script> function showModal() { /* $('#modalEdit').show(700); */ $('#modalEdit').fadeToggle('slow'); } function hideModal() { /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'block' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'block' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'block' }); } function onMyFrameLoad() { var iframeEdit = document.getElementById('myIFrame'); var iframeEditHtml = iframeEdit.contentDocument || iframeEdit.contentWindow.document; /* inLine html */ Array.from(iframeEditHtml.getElementsByClassName('print:hidden')).forEach( function(element, index, array) { element.remove() } );iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText = iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText + " ⁠— {{Strings.InLineEdit}}"; iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[1].style.color = 'transparent' ;; /* dlt btn */ Array.from(iframeEditHtml.getElementsByTagName('a')).forEach(function (element, index, array) { if (element.innerText== 'Delete' || element.innerText== 'মুছুন') { element.remove()} }); window.frames['myIFrame'].contentDocument.oncontextmenu = function(){ return false; }; Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) { if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') { element.style.display = 'none' } }); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) { element.parentNode.style.display = 'none' }); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {element.parentElement.parentElement.style.display = 'none' }); } </script>""");
                        // fadeToggle in showModal and hideModal needs jQuery loaded on the page.
                        Script("resources/jquery/jquery-1-8-2-min.js");
                        Write("""<div id="modalEdit"> <div class="close" onClick="hideModal()">&times;</div> <iframe name="modal_Edit" src="" onload="onMyFrameLoad(this)" id="myIFrame"></iframe> </div>""");
                        // The target="modal_Edit" attribute loads the edit form into the named
                        // iframe instead of navigating away, and the onclick makes the modal
                        // visible at the same time.
                        var link = $"<a href=\"{editHandler.ToUrl()}\" class=\"btn btn-sm btn-default\" style=\"font-weight: bold;margin-right: 5px;\" target=\"modal_Edit\" onclick=\"showModal()\">{Strings.InLineEdit}</a>";
                        Write(link);
                        // History is keyed by the record's Key as Object, not as Key, and returns
                        // to this view.
                        var history =
                            new History
                            {
                                FileID = FileID,
                                Object = Key,
                                Referrer = referrer
                            };

                        using (A(history.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold; margin-right: 5px"))
                        {
                            Write(Strings.History);
                        }

                        // Turning the edit handler into a clone request: the old Key moves to
                        // Clone and Key is cleared, so the form creates a new record. Referrer is
                        // the page that led here, not this view, so after cloning the user returns
                        // to where they came from.
                        if (editHandler != null)
										{
											editHandler.Clone = editHandler.Key;
											editHandler.Key = null;
											editHandler.Referrer = Referrer;

											using (A(editHandler.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold; margin-right: 5px"))
											{
												Write(Strings.Clone);
											}
										}
									}
									
									// Each entry passes this record's Key as Source to a new
									// supplier or customer form, so that form knows which record
									// the copy is made from.
									var copyToOptions = GetCopyToOptions();

									if (copyToOptions != null && copyToOptions.Length > 0)
									{
										using (Div(null, null, null, null, null, null, "btn-group"))
										{
											using (Button(null, null, "btn btn-default dropdown-toggle btn-sm", null, "font-weight: bold; margin-right: 5px", null, null, null, null, null, "toggle=dropdown"))
											{
												Write(Strings.CopyTo);

												using (Span(null, "caret", null, "margin-left: 5px"))
												{
												}
											}

											using (Ul(null, "dropdown-menu"))
											{
												foreach (var type in copyToOptions)
												{
													if (type == typeof(Supplier))
													{
														using (Li())
														{
															using (A(new SupplierForm { FileID = FileID, Source = Key, Referrer = referrer }.ToUrl()))
															{
																Write(Strings.NewSupplier);
															}
														}
													}

													if (type == typeof(Customer))
													{
														using (Li())
														{
															using (A(new CustomerForm { FileID = FileID, Source = Key, Referrer = referrer }.ToUrl()))
															{
																Write(Strings.NewCustomer);
															}
														}
													}
												}
											}
										}
									}
								}
								
								// The custom button is fetched before the e-mail cell so that
								// cell's style can change depending on whether the custom-button
								// cell follows it.
								var customButton = GetCustomButton();

								using (Td(null, null, null, null, null, null, "border-left: 0px solid #fff; padding-right: 0px; padding-left: 0px; width: 1px; white-space: nowrap" + (customButton != null ? "; border-right: 0px solid #ddd" : string.Empty)))
								{
									// The localized type name is passed both as the first and the
									// second argument, and the record Key identifies what is sent.
									PrintEmailButtons(objTitle, objTitle, null, null, Key);
								}

								if (customButton != null)
								{
									using (Td(null, null, null, null, null, null, "border-left: 0px solid #fff; padding-left: 0px; width: 1px; white-space: nowrap"))
									{
										if (customButton.HttpHandler is BusinessTemplate x)
											x.Referrer = referrer;

										using (A(customButton.HttpHandler.ToUrl(), null, null, null, "btn btn-default btn-sm", null, "font-weight: bold"))
										{
											Write(customButton.Name);
										}
									}
								}

								using (Td(null, null, null, null, null, null, "padding-left: 10px; text-align: right; white-space: nowrap"))
								{
									// Navigation needs Position, MaxPosition and a non-blank
									// Referrer. The Referrer must look like
									// "/Handler?…&Array=data&…": the first character and
									// everything from "?" on are stripped to get the handler name,
									// and the text between "&Array=" and the next "&" is the
									// serialized list state. A Referrer without "?" or "&Array="
									// makes the indexing throw.
									if (this.Position.HasValue && this.MaxPosition.HasValue)
									{
										if (!string.IsNullOrWhiteSpace(this.Referrer))
										{
											var x = this.Referrer.Split('?');
											var y = x[0].Substring(1);
											var z = x[1].Split("&Array=")[1].Split("&")[0];

											// Only a handler name known to the assembly is
											// deserialized, and only a result that is a Table
											// yields buttons; anything else draws no navigation.
											if (Assembly.ContainsHttpHandler(y))
											{
												var z1 = Serialization.Deserialize2(this.Assembly.GetHttpHandlerType(y), z) as Table;

												if (z1 != null)
												{
													using (Div(null, null, null, null, null, null, "btn-group"))
													{
														// One deserialized list object is reused for all
														// four links, and its Redirect is set just before
														// each ToUrl. For Position 3 of 10 this gives
														// first=1, previous=2, next=4 and last=10. First and
														// previous are disabled at Position ≤ 1; next and
														// last are disabled at Position ≥ MaxPosition.
														z1.Redirect = 1;

														const string cssClass1 = "btn btn-default btn-sm";



														using (A(z1.ToUrl(), null, null, null, cssClass1 + (this.Position.Value <= 1 ? " disabled" : string.Empty), null, "font-weight: bold; min-width: 60px"))
														{
															I("fas fa-step-backward");
														}

														z1.Redirect = this.Position.Value - 1;

														using (A(z1.ToUrl(), null, null, null, cssClass1 + (this.Position.Value <= 1 ? " disabled" : string.Empty), null, "font-weight: bold; min-width: 60px"))
														{
															I("fas fa-backward");
														}
													}

													using (Span(null, null, null, "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
													{
														// Shown as, for example, "1,234 / 5,000" with
														// grouping taken from the current thread's culture.
														Write(this.Position.Value.ToString("N0", Thread.CurrentThread.CurrentCulture) + " / " + this.MaxPosition.Value.ToString("N0", Thread.CurrentThread.CurrentCulture));
													}
													
													using (Div(null, null, null, null, null, null, "btn-group"))
													{
														var cssClass = "btn btn-default btn-sm";

														z1.Redirect = this.Position.Value + 1;

														using (A(z1.ToUrl(), null, null, null, cssClass + (this.Position >= this.MaxPosition ? " disabled" : string.Empty), null, "font-weight: bold; min-width: 60px"))
														{
															I("fas fa-forward");
														}

														z1.Redirect = this.MaxPosition.Value;

														using (A(z1.ToUrl(), null, null, null, cssClass + (this.Position.Value >= this.MaxPosition.Value ? " disabled" : string.Empty), null, "font-weight: bold; min-width: 60px"))
														{
															I("fas fa-step-forward");
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}

					{
						// The print: and dark: prefixed classes restyle the wrapper for printing
						// and dark mode, so the printed page keeps only the plain body.
						var cssClass = "p-8 shadow-inner bg-neutral-100 border border-neutral-200 border-b-0";
						cssClass += " dark:shadow-none dark:border-slate-700 dark:bg-slate-800";
						cssClass += " print:shadow-none print:p-0 print:border-0";

						using (Div(null, null, null, null, null, null, cssClass)) {
							// The "printable-content" id marks the body as the only part meant for
							// printing. The vendor-specific fill-available widths let the card
							// stretch across browsers while min-width: max-content keeps wide item
							// tables from wrapping.
							using (Div("printable-content", null, null, null, null, null, "border shadow rounded-lg bg-white float-left p-8 print:shadow-none print:border-0", "overflow: overlay; width: -webkit-fill-available; width: -moz-available; width: -ms-available; width: -o-available;min-width: max-content; font-size: 12px"))
							{
								InnerGet3(o, objTitle);
							}

							using (Div(null, null, null, null, null, null, null, "clear: both"))
							{
							}
						}
					}
					
					Script("resources/jquery/jquery-1-8-2-min.js");

					// The attachments footer is print:hidden, and the inline-edit script above
					// hides it while the modal is open.
					if (CanHaveAttachments())
					{
						using (Style())
						{
							// The .btn-file rules stretch an invisible file input over the "New
							// attachment" button, so a click anywhere on the button opens the file
							// picker.
							Write("#attachments div.btn-group { margin-left: 0px; margin-right: 10px; margin-top: 2px; margin-bottom: 2px }");
							Write("#attachments img { margin-top: -1px; margin-left: 10px }");

							Write(".btn-file { position: relative; overflow: hidden; }");
							Write(".btn-file input[type=file] { position: absolute; top: 0; right: 0; min-width: 100%; min-height: 100%; font-size: 100px; text-align: right; filter: alpha(opacity=0); opacity: 0; outline: none; background: white; cursor: inherit; display: block; }");
						}

                        using (Div(null, null, null, null, null, null, "panel-footer print:hidden"))
						{
							using (Table(null, null, "border-collapse: separate", null, null))
							{
								using (Tr())
								{
                                    // Permissions are read once and checked against this handler's
                                    // namespace, so one grant covers all views in the same
                                    // namespace.
                                    var currentUserPermissions = GetCurrentUserPermissions(FileID);

                                    using (Td(null, null, null, null, null, null, "padding-right: 10px"))
                                    {
                                        I("fas fa-paperclip", null, "font-size: 16px; color: #ccc");
                                    }

                                    using (Td(null, null, null, null, null, null, "border-right: 1px solid #ddd; padding-right: 5px"))
									{
										using (Div("attachments", null, null, null, null, null, "btn-toolbar"))
										{
											// Lists only attachments whose Object is this record's
											// Key, sorted by name; the name is HTML-encoded
											// because it comes from the uploaded file.
											foreach (var attachment in ApplicationData.Get(FileID).OfType<Attachment>().Where(x => x.Object == Key).OrderBy(x => x.Name))
											{
												using (Div(null, null, null, null, null, null, "btn-group btn-group-xs"))
												{
                                                    using (Button(null, null, "btn btn-default x-btn-view-attachment", null, null, null, null, null, new ViewAttachment { FileID = FileID, Key = attachment.Key }.ToUrl(), attachment.Key.ToString()))
                                                    {
                                                        Write(System.Net.WebUtility.HtmlEncode(attachment.Name));
                                                    }

                                                    // Without delete permission a disabled × with no URL
                                                    // is drawn, so each attachment group keeps the same
                                                    // shape.
                                                    if (!currentUserPermissions.CanDelete(GetType().Namespace))
                                                    {
                                                        using (Button(null, null, "btn btn-default disabled", null, null, null, null, null, null))
                                                        {
                                                            Write("&times;");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        using (Button(null, null, "btn btn-default x-btn-remove-attachment", null, null, null, null, null, new RemoveAttachment { FileID = FileID, Key = attachment.Key }.ToUrl()))
                                                        {
                                                            Write("&times;");
                                                        }
                                                    }
												}
											}
										}
									}

									using (Td(null, null, null, null, null, null, "border-left: 1px solid #fff; padding-left: 10px"))
									{
                                        // Without create permission a disabled look-alike is drawn
                                        // with no file input. Otherwise the input carries a url
                                        // attribute pointing at NewAttachment, with this record as
                                        // Source.
                                        if (!currentUserPermissions.CanCreate(GetType().Namespace)) 
                                        {
                                            using (Span(null, "btn btn-default btn-sm disabled", null, "font-weight: bold"))
                                            {
                                                Write(Strings.NewAttachment);
                                                Write("&nbsp;…");
                                            }
                                        }
                                        else
                                        {
                                            using (Span(null, "btn btn-default btn-sm btn-file", null, "font-weight: bold"))
                                            {
                                                Write(Strings.NewAttachment);
                                                Write("&nbsp;…");

                                                InputFile("fileupload", null, null, null, null, null, null, null, new Tuple<string, string>("url", new NewAttachment { FileID = FileID, Source = Key }.ToUrl()));
                                            }
                                        }
                                    }
								}
							}
						}
					}
				}
			}

			// Inlines a script embedded in the assembly under the full name of the View type plus
			// ".js". It is typeof(View), not this generic class, so all subclasses share one
			// script. A missing resource writes an empty script block.
			using (Script(false))
			{
				var type = typeof(View);

				var s = type.Assembly.GetManifestResourceStream(type.FullName + ".js");

				if (s != null)
					Write(new System.IO.StreamReader(s).ReadToEnd());
			}
		}

		[SuppressMessage("ReSharper", "NotResolvedInText")]
		protected virtual void InnerGet3(T o, string name)
		{
			using (Table(null, null, "padding: 30px"))
			{
				using (THead())
				{
					using (Tr())
					{
						using (var td = Td(null, null, null, null, null, null, "font-weight: bold; font-size: 32px; padding-bottom: 20px", null, 2))
						{
							Write(name);
						}
					}
				}

				using (TBody())
				{
					// Definitions that apply to T, keyed by their Guid. These serve the
					// Dictionary<Guid,string> form of custom values, while customFields below
					// serves the CustomFields form.
					var customFieldDefinitions =
						ApplicationData.Get(FileID).OfType<CustomField>().Where(x => x.Contains(typeof(T))).ToDictionary(x => x.Key, x => x);

					var customFields = ApplicationData.Get(FileID).GetCustomFields(typeof(T));

					// OrderBy on a bool puts false before true, and OrderBy is stable, so every
					// field keeps its relative order and the CustomFields field alone moves to the
					// end.
					foreach (var fieldInfo in typeof(T).GetFields().OrderBy(x => x.Name == "CustomFields"))
					{
						// Identity, timestamp, obsolete, starting-balance and [Hidden] fields are
						// never shown, whatever their value.
						if (fieldInfo.Name == "Key") continue;
						if (fieldInfo.Name == "Timestamp") continue;

						if (fieldInfo.Name.StartsWith("Obsolete_")) continue;

						if (fieldInfo.Name.StartsWith("StartingBalance")) continue;

						if (fieldInfo.GetCustomAttribute<HiddenAttribute>() != null) continue;

						var value = fieldInfo.GetValue(o);

						// A null field draws nothing, not even a label.
						if (value == null) continue;

						// Custom Fields
						{
							if (value is Dictionary<Guid, string> customvalues)
							{
								// The heading is written only if at least one non-blank value has
								// a matching definition. Values without a definition, and
								// definitions without a value, are skipped below.
								if (customvalues.Any(x => customFieldDefinitions.ContainsKey(x.Key) && !string.IsNullOrWhiteSpace(x.Value)))
								{
									using (Tr())
									{
										using (Td(null, null, null, null, null, null, "padding: 5px; padding-left: 0px; padding-top: 20px; font-weight: bold", null, 2))
										{
											Write(Strings.CustomFields);
										}
									}
								}

								// Rows follow the definitions' Position, then Name, not the
								// dictionary's order.
								foreach (var definition in customFieldDefinitions.Values.OrderBy(x => x.Position).ThenBy(x => x.Name))
								{
									if (customvalues.ContainsKey(definition.Key))
									{
										var x = customvalues[definition.Key];

										if (!string.IsNullOrWhiteSpace(x))
										{
											using (Tr())
											{
												using (Td(null, null, null, null, null, null, "padding: 5px; padding-left: 0px; white-space: nowrap; width: 1px; padding-right: 20px"))
												{
													Write(System.Net.WebUtility.HtmlEncode(definition.Name));
												}

												using (Td(null, null, null, null, null, null, "padding: 5px"))
												{
													// Date values are stored as text in the "yyyy-M-d"
													// pattern and shown in the current culture's short
													// date form. Text that does not match falls through
													// to plain escaped text, as does a number that fails
													// to parse.
													if (definition.Type == CustomFieldStyle.Date && DateTime.TryParseExact(x, "yyyy-M-d", null, System.Globalization.DateTimeStyles.None, out var y))
													{
														Write(y.ToShortDateString());
													}
													else if (definition.Type == CustomFieldStyle.Number && decimal.TryParse(x, out var n))
													{
														Write(n.ToNumberString());
													}
													else
													{
														// Text is HTML-encoded first and only then gets line
														// breaks, so "a\r\nb" becomes "a<br />b" while any
														// markup in the value stays escaped.
														Write(System.Net.WebUtility.HtmlEncode(x).Replace("\r", string.Empty).Replace("\n", "<br />"));
													}
												}
											}
										}
									}
								}
							}
							else if (value is CustomFields customFieldsValues)
							{
								// Despite its name, this flag means "heading not yet written". It
								// starts true and is cleared after the first non-null value writes
								// the Custom Fields heading, so the heading appears once and only
								// when something follows it.
								var hasCustomFields = true;

								// Only definitions flagged DisplayOnView are shown. A value of a
								// type not matched below leaves an empty value cell.
								foreach (var definition in customFields.Where(x => x.DisplayOnView))
								{
									var customFieldValue = customFieldsValues.GetValue(definition);

									if (customFieldValue != null)
									{
										if (hasCustomFields)
										{
											using (Tr())
											{
												using (Td(null, null, null, null, null, null, "padding: 5px; padding-left: 0px; padding-top: 20px; font-weight: bold", null, 2))
												{
													Write(Strings.CustomFields);
												}
											}

											hasCustomFields = false;
										}

										using (Tr())
										{
											using (Td(null, null, null, null, null, null, "padding: 5px; padding-left: 0px; white-space: nowrap; width: 1px; padding-right: 20px"))
											{
												Write(System.Net.WebUtility.HtmlEncode(definition.Name));
											}

											using (Td(null, null, null, null, null, null, "padding: 5px"))
											{
												if (customFieldValue is DateTime dateTime)
													Write(dateTime.ToShortDateString());
												else if (customFieldValue is decimal number)
													Write(number.ToNumberString());
												else if (customFieldValue is string y)
													Write(System.Net.WebUtility.HtmlEncode(y).Replace("\r", string.Empty).Replace("\n", "<br />"));
												else if (customFieldValue is bool b)
													Write(b ? Strings.Yes : "-");
												else if (customFieldValue is string[] array)
													Write(System.Net.WebUtility.HtmlEncode(string.Join(", ", array)));
											}
										}
									}
								}
							}
							else if (value is Array x)
							{
								using (Tr())
								{
									using (Td(null, null, null, null, null, null, "padding: 5px; padding-left: 0px; padding-top: 20px; font-weight: bold", null, 2))
									{
										Write(Strings.GetPropertyValue(fieldInfo.Name));
									}
								}

								using (Tr())
								{
									using (Td(null, null, null, null, null, null, null, null, 2))
									{
										var length = x.Length;

										var properties = x.GetType().GetElementType().GetFields().Where(x => !x.Name.StartsWith("Obsolete_")).ToArray();

										using (Table(null, null, "border-collapse: collapse"))
										{
											using (Tr())
											{
												foreach (var property in properties)
												{
													using (Th(null, null, null, "border: 1px solid #000; padding: 5px; font-weight: bold"))
													{
														Write(Strings.GetPropertyValue(property.Name));
													}
												}
											}

											for (var i = 0; i < length; i++)
											{
												var v = x.GetValue(i);

												using (Tr())
												{
													foreach (var property in properties)
													{
														using (Td(null, null, null, null, null, null, "border: 1px solid #000; padding: 5px"))
														{
															var y = property.GetValue(v);

															// Each cell goes through GetTextValue, so zeros,
															// false values and unresolved blanks show as empty
															// cells rather than "0" or "False".
															Write(System.Net.WebUtility.HtmlEncode(GetTextValue(y)));
														}
													}
												}
											}
										}
									}
								}
							}
							else
							{
								// Only int and decimal zeros and false bools are hidden; other
								// numeric types show even when zero.
								if (value is int z && z == 0) continue;
								if (value is bool w && !w) continue;

								if (value is decimal dec && dec == 0) continue;

								var textValue = value.ToString();

								// A Guid is shown as the name of the named object it refers to; if
								// no such object exists, the raw Guid text is shown instead.
								if (value is Guid g)
								{
									var obj = ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(g);

									if (obj != null)
										textValue = obj.GetName();
								}

								// A true bool is shown as the localized HasBeenMarked text, since
								// false ones were already skipped above.
								if (value is bool) textValue = Strings.HasBeenMarked;

								if (string.IsNullOrWhiteSpace(textValue)) continue;

                                using (Tr())
                                {
                                    using (Td(null, null, null, null, null, null, "padding: 5px; padding-left: 0px; white-space: nowrap; width: 1px; padding-right: 20px; font-weight: bold"))
                                    {
                                        Write(Strings.GetPropertyValue(fieldInfo.Name));
                                    }

                                    using (Td(null, null, null, null, null, null, "padding: 5px"))
                                    {
                                        Write(System.Net.WebUtility.HtmlEncode(textValue).Replace("\r", string.Empty).Replace("\n", "<br />"));
                                    }
                                }
                            }
						}
                    }

					// Only CustomerDashboard records get an extra row that opens the customer
					// dashboard summary, for this Key and file, in a new tab.
					if (typeof(T) == typeof(LanlaToWebdotNet.Model.CustomerDashboard)) 
					{
						var customerDashboard = new ZaldaFen.HttpHandlers.CustomerDashboard.Summary.CustomerDashboard { CustomerDashboard = Key, Business = FileID};
						
						using (Tr())
                        {
                            using (Td(null, null, null, null, null, null, "padding-top: 20px", null, 2))
                            {
                                using (A(customerDashboard.ToUrl(), null, null, null, null, null, "font-weight: bold", null, null, null, null, "_blank")) 
								{
									Write("Go to Customer Dashboard");
								} 
                            }
                        }
                    }
				}
            }
		}
        #endregion

		/// <summary>
		/// Turns one item-table cell value into display text, or null for nothing to show. It
		/// applies the same rules as the scalar branch of InnerGet3: null, int 0, false, decimal 0
		/// and blank text give null, and a Guid is replaced by the referenced object's name when
		/// found. Unlike that branch, a true bool returns bool.ToString, which is "True".
		/// </summary>
		private string GetTextValue(object value)
		{
			if (value == null) return null;

			if (value is int v && v == 0) return null;
			if (value is bool b && !b) return null;

			if (value is decimal dec && dec == 0) return null;

			var text = value.ToString();

			if (value is Guid id)
			{
				var obj = ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(id);

				if (obj != null)
					text = obj.GetName();
			}

			if (string.IsNullOrWhiteSpace(text)) return null;

			return text;
		}
	}
}
