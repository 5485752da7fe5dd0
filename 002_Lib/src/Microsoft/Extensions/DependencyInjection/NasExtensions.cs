/*
 * Registers the NAS share services from either a configure delegate or a configuration section.
 * Both paths add the same post-configuration and register FileShareHelper as the single
 * IFileShareHelper. The post-configuration validates Share and Temp, creates the directories,
 * rewrites Temp under the system temp folder, and copies Key into the static StreamExtensions.Key.
 */
using System;
using System.Text;
using Lib.NasShare;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class NasExtensions
    {
        public static void AddNasShare(this IServiceCollection services, Action<NasOptions> builder)
        {
            services.Configure(builder);
            services.AddNasShareService();
        }

        public static void AddNasShare(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<NasOptions>(configuration);
            services.AddNasShareService();
        }

        private static void AddNasShareService(this IServiceCollection services)
        {
            // This runs when the options value is first built, for example when FileShareHelper is
            // constructed. A blank Share or Temp therefore throws at that point, not at
            // registration.
            services.PostConfigure<NasOptions>(options =>
            {
                options.EnsureDirectoriesCreate();
                if (options.Key != null)
                {
                    // UnicodeEncoding gives two bytes per character, so an 8-character key yields
                    // 16 bytes. A null Key leaves any earlier static key in place.
                    StreamExtensions.Key = new UnicodeEncoding().GetBytes(options.Key);
                }
            });
            services.AddSingleton<IFileShareHelper, FileShareHelper>();
        }
    }
}
