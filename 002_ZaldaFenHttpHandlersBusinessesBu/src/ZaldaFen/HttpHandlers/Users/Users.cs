using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Users;

/// <summary>
/// The administrator's list of the users, where DeleteUser and Impersonate return. Users.Administrator,
/// the administrator's key, is HttpHandler.Administrator.
/// </summary>
[ProtoContract]
sealed class Users : Template
{
	protected override Task InnerGet()
	{
		if (!IsAdministrator())
		{
			Response.Redirect(new Businesses.Businesses().ToUrl());
			return Task.CompletedTask;
		}

		using (Div(@class: "text-3xl font-bold"))
			Write(Strings.Users);
		using (Table())
			foreach (var user in ApplicationData.Get(ApplicationData.Users).OfType<User>().Where(x => x.Key != Administrator).OrderBy(x => x.Name))
				using (Tr())
				{
					using (Td()) Write(user.Name);
					using (Td()) Write(user.Username);
					using (Td())
					using (A(new Impersonate { User = user.Key }.ToUrl()))
						Write(Strings.Impersonate);
					using (Td())
					using (A(new DeleteUser { Key = user.Key }.ToUrl()))
						Write(Strings.Delete);
				}
		return Task.CompletedTask;
	}
}
