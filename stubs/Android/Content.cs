// Stand-in for the Android host: contexts, intents, broadcast receivers and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Starts the activities and services of this one process and gives the host's one
    /// NotificationManager and AlarmManager.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public const string AlarmService = "alarm";

        private static readonly NotificationManager notificationManager = new NotificationManager();

        private static readonly AlarmManager alarmManager = new AlarmManager();

        private static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();

        private static int lastStartId;

        public Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>
        /// Makes a new activity of the intent's class, hands it the intent and creates it.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Type);
            activity.Intent = intent;
            activity.PerformCreate(null);
        }

        /// <summary>
        /// One instance per service class: created on its first start, given every start command.
        /// </summary>
        public void StartService(Intent intent)
        {
            lock (services)
            {
                if (!services.TryGetValue(intent.Type, out Service service))
                {
                    service = (Service)Activator.CreateInstance(intent.Type);
                    services[intent.Type] = service;
                    service.OnCreate();
                }

                service.OnStartCommand(intent, 0, ++lastStartId);
            }
        }

        public void StartForegroundService(Intent intent) => StartService(intent);

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return notificationManager;
                case AlarmService:
                    return alarmManager;
                default:
                    return null;
            }
        }
    }

    public class Intent
    {
        private readonly Bundle extras = new Bundle();

        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }

        /// <summary>
        /// The class of the activity, service or receiver that the intent is aimed at.
        /// </summary>
        internal Type Type { get; }

        public Intent PutExtra(string name, string value)
        {
            extras.PutString(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            foreach (KeyValuePair<string, object> extra in extras.Values)
            {
                this.extras.Values[extra.Key] = extra.Value;
            }

            return this;
        }

        public string GetStringExtra(string name) => extras.Values.TryGetValue(name, out object value) ? (string)value : null;

        public long GetLongExtra(string name, long defaultValue) => extras.Values.TryGetValue(name, out object value) ? (long)value : defaultValue;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>
        /// The id's name comes from the app's Resource.String class, its text from the app's
        /// Resources/values/strings.xml beside the program.
        /// </summary>
        public string GetString(int id)
        {
            string name = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .Select(assembly => assembly.GetTypes().FirstOrDefault(type => type.FullName.EndsWith(".Resource+String")))
                .Where(type => type != null)
                .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
                .First(field => field.IsLiteral && (int)field.GetRawConstantValue() == id).Name;

            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "values", "strings.xml");

            return XDocument.Load(fileName).Root.Elements("string").First(element => (string)element.Attribute("name") == name).Value;
        }
    }
}
