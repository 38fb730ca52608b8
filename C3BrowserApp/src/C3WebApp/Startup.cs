using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using C3WebApp.Helpers;
using System.Diagnostics;
using Microsoft.Extensions.FileProviders;

namespace C3WebApp
{
	public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public void Configure(IApplicationBuilder app, IHostingEnvironment env)
		{
			// Every start empties the current-report folder of its files (subfolders are kept), so
			// only reports from this run are served.
			var path = @"C:\GRL\GRL-WP-TPR-C3\Report\CurrentReport";

			if (Directory.Exists(path))
			{
				var dir = new DirectoryInfo(path);
				foreach (FileInfo file in dir.GetFiles()) file.Delete();
			}
			else
			{
				Directory.CreateDirectory(path);
			}

			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseHsts();
			}

			app.UseDefaultFiles();
			app.UseStaticFiles();

			// Serves that folder under "/Report" with caching disabled, so a browser reloading a
			// report always gets the freshly written file. The provider needs a rooted path, which
			// a drive-letter path is not under Mono (there it names a folder in the working folder).
			app.UseStaticFiles(new StaticFileOptions()
			{
				FileProvider = new PhysicalFileProvider(Path.GetFullPath(path)),
				RequestPath = new PathString("/Report"),
				OnPrepareResponse = context =>
				{
					context.Context.Response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
					context.Context.Response.Headers.Add("Pragma", "no-cache");
					context.Context.Response.Headers.Add("Expires", "0");
				}
			});

			// CORS must come before MVC so the policy applies to controller responses.
			app.UseCors("MyPolicy");
			var controllerHelper = ControllerHelper.GetControllerHelper;

			// The browser is opened while the pipeline is still being built; the page may request
			// before the server is listening.
			LaunchBrowser(env);

			app.UseMvc();

			app.UseSwagger();

			// Enable middleware to serve swagger-ui (HTML, JS, CSS, etc.), specifying the Swagger JSON endpoint.
			app.UseSwaggerUI(c =>
			{
				// This path must match the "v0.1" document name registered in ConfigureServices.
				c.SwaggerEndpoint("/swagger/v0.1/swagger.json", "C3 Web API V0.1");
				c.DocumentTitle = "C3WebAPI";
			});
		}

		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{

			// Only the locally launched page's origin may call the API, with any method and header;
			// controllers opt in through EnableCors with this policy name.
			services.AddCors(o => o.AddPolicy("MyPolicy", builder =>
			{
				builder.WithOrigins("http://localhost:3003", "http://127.0.0.1:3003")
					   .AllowAnyMethod()
					   .AllowAnyHeader();

			}));
			services.AddMvc().SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Version_2_1);


			services.AddMvc().AddJsonOptions(options =>
			{
				options.SerializerSettings.Converters.Add(new StringEnumConverter());
			});

			// Register the Swagger generator, defining one or more Swagger documents
			services.AddSwaggerGen(c =>
			{
				c.SwaggerDoc("v0.1", new OpenApiInfo
				{
					Title = "C3 Web API",
					Description = "GRL C3 QI Application Web API",
					Version = "0.1",
					Contact = new OpenApiContact { Email = "support@vendor.example", Name = "Example Test Labs", Url = new Uri("https://vendor.example/usb-QI-c3/") }
				});

				// Both XML documentation files must exist beside the executable, or Swagger
				// generation fails.
				var apiPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"C3BrowserApp.xml");
				var frmWrkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"AppFrmWrk.xml");
				c.IncludeXmlComments(apiPath, includeControllerXmlComments: false);
				c.IncludeXmlComments(frmWrkPath, includeControllerXmlComments: false);
				c.DescribeAllEnumsAsStrings();
			});
		}

		private static void LaunchBrowser(IHostingEnvironment env)
		{
			try
			{

				Process.Start("cmd", "/C start http://localhost:3003");
			}
			catch (Exception)
			{
			}

		}
	}
}
