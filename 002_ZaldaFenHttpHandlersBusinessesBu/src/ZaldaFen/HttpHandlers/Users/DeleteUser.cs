/*
 * Shows a confirmation page for removing one user and, on post, hands that user's key to
 * ApplicationData.Process, with both steps limited to administrators. GET and POST each load the
 * current user and send anyone who is not an admin back to the users list. GET also looks up the
 * target in the same store and redirects if it is absent. Otherwise GET renders a form whose
 * danger button posts back to this handler, next to a cancel link to the list. POST always ends
 * with a redirect to the users list.
 */
using HttpFramework;
using ProtoBuf;
using System;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Users;

[ProtoContract]
sealed class DeleteUser : Template
{
	/// <summary>
	/// Identifies the user to remove; as protobuf member 1 it is part of this handler's serialized
	/// state, so the posted form reaches the same key.
	/// </summary>
	[ProtoMember(1)]
	public Guid Key;

	protected override Task InnerGet()
	{
		var currentUser = GetCurrentUser();
		if (currentUser == null || currentUser.Type != UserType.Admin)
		{
			Response.Redirect(new Users().ToUrl());
			return Task.CompletedTask;
		}

		// Loads the target only to confirm it exists before the prompt is shown; an unknown key
		// sends the admin back to the list.
		var user = ApplicationData.Get(Guid.Empty.ToString("N")).SingleOrDefault<User>(Key);
		if (user == null)
		{
			Response.Redirect(new Users().ToUrl());
			return Task.CompletedTask;
		}

		if (user.Businesses == null)
			user.Businesses = [];

		using (Div(class_: "bg-white p-16 border border-neutral-300 shadow max-w-prose mx-auto"))
		using (PostForm(false))
		using (Div(class_: "flex flex-col space-y-8"))
		{
			using (Div(class_: "text-3xl font-bold"))
				Write(Strings.User);

			Hr();

			using (Div(class_: "font-bold"))
				Write(Strings.Are_you_sure);

			Hr();

			using (Div(class_: "flex space-x-4 rtl:space-x-reverse items-center"))
			{
				using (DangerButton())
					Write(Strings.Delete);

				using (DefaultLink(new Users().ToUrl()))
					Write(Strings.Cancel);
			}
		}

		return Task.CompletedTask;
	}

	protected override Task InnerPost()
	{
		var currentUser = GetCurrentUser();
		if (currentUser == null || currentUser.Type != UserType.Admin)
		{
			Response.Redirect(new Users().ToUrl());
			return Task.CompletedTask;
		}

		// Process is called with the bare key here, not a loaded User, and is given the same store
		// name as the lookup.
		ApplicationData.Process(Guid.Empty.ToString("N"), Key);
		Response.Redirect(new Users().ToUrl());
		return Task.CompletedTask;
	}
}
