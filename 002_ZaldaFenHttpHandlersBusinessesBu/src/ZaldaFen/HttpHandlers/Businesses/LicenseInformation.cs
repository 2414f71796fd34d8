/*
 * Renders a license information page and handles a post that reindexes a business database. On GET
 * it writes a card holding a license table and end-user license terms, choosing between two
 * prebuilt HTML blocks depending on whether License.lic exists in the working directory. When the
 * file exists, the table cells start empty and client scripts fill them from the /license endpoint
 * and run a live countdown to the expiry date; otherwise trial values are baked into the markup. A
 * script that sets the year and a Web or Desktop label is written in both cases. On POST the
 * business named by the Business field has its SQLite database reindexed, if it exists, and the
 * browser is redirected to the businesses list.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using HttpFramework;
using HttpFramework.Html;
using SQLite;

// ReSharper disable once CheckNamespace
namespace ZaldaFen.HttpHandlers.Businesses {
	/// <summary>
	/// License Information page.
	/// </summary>
	[ProtoBuf.ProtoContract]
	sealed class LicenseInformation : Template {		
		/// <inheritdoc />
		protected override Task InnerGet() {
			// Declared with using var, so the div is disposed only when the method returns; every
			// block and script written below therefore lands inside this card.
			using var divAdjacentElements = Div(classes: "bg-white border border-neutral-300 shadow p-16 mx-auto max-w-prose");
			// The relative path is resolved against the process working directory, not the
			// business, so every business sees the same license state. The table cells here are
			// empty or Null placeholders that the scripts written further down overwrite.
			if (File.Exists(path: "License.lic"))
				Write(value: "<p>&nbsp;</p> <p><strong>LanlaTo web | Cloud Accounting Software - </strong>License Information</p> <p>&nbsp;</p> <hr /> <p>&nbsp;</p> <table style='height: 235px; width: 100%; border-collapse: collapse; border-style: none;font-size: 12px;' border='1'> <tbody> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Licensed to : </strong></td> <td style='width: 64.597%; height: 18px;' class='licensedTo'>&nbsp;</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Email :</strong></td> <td style='width: 64.597%; height: 18px;' class='email'>&nbsp;</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Subscription :</strong></td> <td style='width: 64.597%; height: 18px;'><span class='subscription'></span> <span class='webDesktop' style='font-weight: bolder;'> </span></td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>User :</strong></td> <td style='width: 64.597%; height: 18px;' class='user'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Company Database :</strong></td> <td style='width: 64.597%; height: 18px;' class='database'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>License Issued :</strong></td> <td style='width: 64.597%; height: 18px;' class='licenseIssued'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>License Expired :</strong></td> <td style='width: 64.597%; height: 18px;' class='licenseExpired'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Expired In : <br /></strong></td> <td style='width: 64.597%; height: 18px;' class='expiredIn'>&nbsp;Null</td> </tr> </tbody> </table> <p>&nbsp;</p> <p><strong>Copyright &copy; <span class='year'></span> LanlaTo web | Accounting Software Systems. All rights reserved.<br /></strong></p> <p>&nbsp;</p> <p><strong>LanlaTo web | Cloud Accounting Software</strong> END USER LICENSE AGREEMENT (EULA)</p> <p>&nbsp;</p> <hr /> <p>&nbsp;</p> <style> ol, ul, menu { list-style: disc; margin: 0; padding: 0; }</style> <div style='margin-left: 15px;'> <ul> <li>The software is provided 'as is,'. No warranty of any kind is expressed or implied. You use at your own risk. Neither the author, the licensor nor the agents of the licensor will be liable for data loss, damages, loss of profits or any other kind of loss while using or misusing this software.</li> <li>There are no additional license fees, apart from the cost of the license, associated with the creation and distribution of <strong>LanlaTo web | Cloud Accounting Software.</strong></li> <li>You may not use, copy, emulate, clone, rent, lease, sell, modify, decompile, disassemble, otherwise reverse engineer, or transfer the licensed software, or any subset of the licensed software, except as provided for in this agreement. Any such unauthorized use shall result in immediate and automatic termination of this license and may result in criminal and/or civil prosecution.</li> <li>Installing and using the software signifies acceptance of these terms and conditions of the license. If you do not agree with the terms of this license, you must remove all software files from your storage devices and cease to use the software.</li> </ul> </div> <p>&nbsp;</p> <p>&nbsp;</p>");
			// Same page layout as the licensed branch, but with trial values written straight into
			// the licensedTo, email and subscription cells, and no script later replaces them.
			if (!File.Exists(path: "License.lic"))
				Write(value: "<p>&nbsp;</p> <p><strong>LanlaTo web | Cloud Accounting Software - </strong>License Information</p> <p>&nbsp;</p> <hr /> <p>&nbsp;</p> <table style='height: 235px; width: 100%; border-collapse: collapse; border-style: none;font-size: 12px;' border='1'> <tbody> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Licensed to : </strong></td> <td style='width: 64.597%; height: 18px;' class='licensedTo'>&nbsp;Trial User</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Email :</strong></td> <td style='width: 64.597%; height: 18px;' class='email'>&nbsp;contact@vendor.example</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Subscription :</strong></td> <td style='width: 64.597%; height: 18px;'><span class='subscription'>&nbsp;Trial Subscription </span> <span class='webDesktop' style='font-weight: bolder;'> </span></td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>User :</strong></td> <td style='width: 64.597%; height: 18px;' class='user'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Company Database :</strong></td> <td style='width: 64.597%; height: 18px;' class='database'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>License Issued :</strong></td> <td style='width: 64.597%; height: 18px;' class='licenseIssued'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>License Expired :</strong></td> <td style='width: 64.597%; height: 18px;' class='licenseExpired'>&nbsp;Null</td> </tr> <tr style='height: 18px;'> <td style='width: 35.4031%; height: 18px;'><strong>Expired In : <br /></strong></td> <td style='width: 64.597%; height: 18px;' class='expiredIn'>&nbsp;Null</td> </tr> </tbody> </table> <p>&nbsp;</p> <p><strong>Copyright &copy; <span class='year'></span> LanlaTo web | Accounting Software Systems. All rights reserved.<br /></strong></p> <p>&nbsp;</p> <p><strong>LanlaTo web | Cloud Accounting Software</strong> END USER LICENSE AGREEMENT (EULA)</p> <p>&nbsp;</p> <hr /> <p>&nbsp;</p> <style> ol, ul, menu { list-style: disc; margin: 0; padding: 0; }</style> <div style='margin-left: 15px;'> <ul> <li>The software is provided 'as is,'. No warranty of any kind is expressed or implied. You use at your own risk. Neither the author, the licensor nor the agents of the licensor will be liable for data loss, damages, loss of profits or any other kind of loss while using or misusing this software.</li> <li>There are no additional license fees, apart from the cost of the license, associated with the creation and distribution of <strong>LanlaTo web | Cloud Accounting Software.</strong></li> <li>You may not use, copy, emulate, clone, rent, lease, sell, modify, decompile, disassemble, otherwise reverse engineer, or transfer the licensed software, or any subset of the licensed software, except as provided for in this agreement. Any such unauthorized use shall result in immediate and automatic termination of this license and may result in criminal and/or civil prosecution.</li> <li>Installing and using the software signifies acceptance of these terms and conditions of the license. If you do not agree with the terms of this license, you must remove all software files from your storage devices and cease to use the software.</li> </ul> </div> <p>&nbsp;</p> <p>&nbsp;</p>");
			// Always written, whatever the license state, because both HTML blocks contain the
			// year span and the webDesktop span this script targets.
			using (Script(false)) {
				Write(value:@"const d = new Date(); let year = d.getFullYear(); document.getElementsByClassName('year')[0].innerHTML = year; if (window.navigator.userAgent.includes('QtWebEngine')) { document.getElementsByClassName('webDesktop')[0].innerHTML += ' (Desktop)'; document.getElementsByClassName('expiredIn')[0].parentElement.remove(); } else { document.getElementsByClassName('webDesktop')[0].innerHTML += ' (Web)' }");
			}
			// Checks the file a third time, on its own, so the two scripts below appear only on
			// the licensed page, whose cells start empty.
			if (File.Exists(path: "License.lic")) {
				using (Script(false)) {
				    // Fetches /license and splits the plain-text body on '|', reading seven fields
				    // by position. For a body with seven pipe-separated fields, field 0 fills
				    // email, 1 licenseIssued, 2 licenseExpired, 3 licensedTo, 4 user, 5 database
				    // and 6 subscription. The server must keep this field order.
				    Write(value:@"async function Info() { const response = await fetch(window.location.origin + '/license'); const info = await response.text(); document.getElementsByClassName('licensedTo')[0].innerHTML = info.split('|')[3]; document.getElementsByClassName('email')[0].innerHTML = info.split('|')[0]; document.getElementsByClassName('subscription')[0].innerHTML = info.split('|')[6]; document.getElementsByClassName('user')[0].innerHTML = info.split('|')[4]; document.getElementsByClassName('database')[0].innerHTML = info.split('|')[5]; document.getElementsByClassName('licenseIssued')[0].innerHTML = info.split('|')[1]; document.getElementsByClassName('licenseExpired')[0].innerHTML = info.split('|')[2]; } Info();");
				}
				using (Script(false)) {
				    // Fetches /license again and parses field 2, the same expiry field shown
				    // above, into the end Date. Every second it writes the time remaining into the
				    // expiredIn cell. For example, a distance of 90,061,000 ms gives 1 day,
				    // 3,661,000 ms left, hence 1 hour, 61,000 ms, 1 minute and 1 second, shown as
				    // "1days 1hrs 1mins 1secs". Once the distance turns negative the interval is
				    // cleared and EXPIRED! is shown.
				    Write(value:@"var end; async function Info() { const response = await fetch(window.location.origin + '/license'); const info = await response.text(); end = new Date(info.split('|')[2]);  } Info(); var _second = 1000; var _minute = _second * 60; var _hour = _minute * 60; var _day = _hour * 24; var timer; function showRemaining() { var now = new Date(); var distance = end - now; if (distance < 0) { clearInterval(timer); document.getElementsByClassName('expiredIn')[0].innerHTML = 'EXPIRED!'; return; } var days = Math.floor(distance / _day); var hours = Math.floor((distance % _day) / _hour); var minutes = Math.floor((distance % _hour) / _minute); var seconds = Math.floor((distance % _minute) / _second); document.getElementsByClassName('expiredIn')[0].innerHTML = days + 'days '; document.getElementsByClassName('expiredIn')[0].innerHTML += hours + 'hrs '; document.getElementsByClassName('expiredIn')[0].innerHTML += minutes + 'mins '; document.getElementsByClassName('expiredIn')[0].innerHTML += seconds + 'secs'; } timer = setInterval(showRemaining, 1000);");
				}
			}
			// All output is written synchronously, so a completed task is returned.
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		protected override Task InnerPost() {
			// Skips the database work when no database exists for this business, so the post still
			// ends in the redirect below.
			if (ApplicationData.Exists(business: Business)) {
				// The connection is disposed when the if block ends, before the redirect is
				// issued.
				using var db = ApplicationData.SQLiteConnection(business: Business);
				// REINDEX with no argument makes SQLite rebuild every index in the database. The
				// returned count is discarded.
				_ = db.Execute(query: "REINDEX");
			}

			// Redirects to the businesses list in both cases, whether or not a reindex ran.
			Response.Redirect(url: new Businesses().ToUrl());
			// The handler does no asynchronous work, so a completed task is returned.
			return Task.CompletedTask;
		}

		/// <summary>
		/// Gets or sets the current business.
		/// </summary>
		[ProtoBuf.ProtoMember(tag: 1)]
		public string Business;
	}
}
