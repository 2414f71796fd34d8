using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Users;

/// <summary>
/// The administrator's list of the users, the administrator among them, with the form of a new user; DeleteUser
/// and Impersonate return here. Users.Administrator, the administrator's key, is HttpHandler.Administrator.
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
			foreach (var user in ApplicationData.Get(ApplicationData.Users).OfType<User>().OrderBy(x => x.Name))
				using (Tr())
				{
					using (Td()) Write(user.Name);
					using (Td()) Write(user.Username);
					using (Td()) Write(Strings.GetPropertyValue(user.Type.ToString()));
					if (user.Key == Administrator)
						continue;
					using (Td())
					using (A(new Impersonate { User = user.Key }.ToUrl()))
						Write(Strings.Impersonate);
					using (Td())
					using (A(new DeleteUser { Key = user.Key }.ToUrl()))
						Write(Strings.Delete);
				}
		Hr();
		WriteNewUser();
		return Task.CompletedTask;
	}

	/// <summary>
	/// The form of a new user, as a record's form is written: the browser edits the user as JSON (Vue), with
	/// one line for each business the user may open, and posts it back in the field Json.
	/// </summary>
	void WriteNewUser()
	{
		using (Div(@class: "text-3xl font-bold"))
			Write(Strings.NewUser);
		Script("resources/vue/vue.js");
		using (Div(id: "app"))
		using (PostForm())
		{
			using (Table())
			{
				foreach (var field in new[] { nameof(User.Name), nameof(User.Username) })
					using (Tr())
					{
						using (Td()) Write(Strings.GetPropertyValue(field));
						using (Td()) InputText(v_model: "model." + field);
					}
				using (Tr())
				{
					using (Td()) Write(Strings.Type);
					using (Td())
					using (Element("select", ("v-model", "model.Type")))
						foreach (var name in Enum.GetNames<UserType>())
							Option(value: name, text: Strings.GetPropertyValue(name));
				}
				using (Tr())
				{
					using (Td()) Write(Strings.GetPropertyValue(nameof(User.Businesses)));
					using (Td())
					{
						using (Table())
						using (Element("tr", ("v-for", "(line, i) in model.Businesses")))
						{
							using (Td())
							using (Element("select", ("v-model", "line.FileID")))
								foreach (var business in ApplicationData.GetAll())
									Option(value: business, text: ApplicationData.Get(business).OfType<BusinessDetails>().FirstOrDefault()?.Name ?? business);
							using (Td())
							{
								Write(HttpFramework.Html.Element.StartTag("input", ("type", "checkbox"), ("v-model", "line.FullAccess")));
								Write(" " + Strings.GetPropertyValue(nameof(UserBusiness.FullAccess)));
							}
							using (Td())
							using (Element("button", ("type", "button"), ("class", "btn btn-default"), ("v-on:click", "model.Businesses.splice(i, 1)")))
								Write("&times;");
						}
						using (Element("button", ("type", "button"), ("class", "btn btn-default"), ("v-on:click", "model.Businesses.push({ FileID: '', FullAccess: false })")))
							Write("+");
					}
				}
			}
			InputHidden("Json");
			using (Button(@class: "btn btn-success", onclick: "document.getElementsByName('Json')[0].value = JSON.stringify(app.$data.model)"))
				Write("Create");
		}
		using (Script())
			Write("var app = new Vue({ el: '#app', data: { model: { Name: '', Username: '', Type: 'Restricted', Businesses: [] } } });");
	}

	/// <summary>Stores the new user the administrator posted and shows the list again.</summary>
	protected override async Task InnerPost()
	{
		if (!IsAdministrator())
		{
			Response.Redirect(new Businesses.Businesses().ToUrl());
			return;
		}
		var user = JsonConvert.DeserializeObject<User>((await Request.ReadFormAsync())["Json"], new StringEnumConverter());
		user.Key = Guid.NewGuid();
		ApplicationData.Process(ApplicationData.Users, user);
		Response.Redirect(ToUrl());
	}
}
