/*
 * Lets an admin act as another user. It adds a new session to the target user's record and saves
 * the record through ApplicationData.Process. It then rewrites the session cookie so that it
 * starts with the target's key and the new session key, followed by the admin's previous cookie
 * value. Non-admins and unknown target keys are sent to the users list; success lands on the
 * businesses list.
 */
using HttpFramework;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Users;

[ProtoContract]
sealed class Impersonate : HttpHandler
{
	[ProtoMember(1)]
	public Guid User;

	public override Task Get()
	{
		var currentUser = GetCurrentUser();
		if (currentUser == null || currentUser.Type != UserType.Admin)
		{
			Response.Redirect(new Users().ToUrl());
			return Task.CompletedTask;
		}

		var impersonatedUser = ApplicationData.Get(Guid.Empty.ToString("N")).SingleOrDefault<User>(User);
		if (impersonatedUser == null)
		{
			Response.Redirect(new Users().ToUrl());
			return Task.CompletedTask;
		}

		// A record with no session list gets an empty one so the Add below does not fail.
		if (impersonatedUser.Sessions == null)
			impersonatedUser.Sessions = new List<Session>();

		var session = new Session { Key = Guid.NewGuid() };
		impersonatedUser.Sessions.Add(session);

		ApplicationData.Process(Guid.Empty.ToString("N"), impersonatedUser);

		// The cookie is HttpOnly and lasts one year.
		Response.Cookies.Append("session", impersonatedUser.Key.ToShortString() + session.Key.ToShortString() + Request.Cookies["session"].ToString(), new()
		{
			HttpOnly = true,
			Expires = DateTime.UtcNow.AddYears(1),
		});

		Response.Redirect(new Businesses.Businesses().ToUrl());
		return Task.CompletedTask;
	}
}
