/*
 * Central logging. Reading logger builds a Serilog logger that writes to the console, to a daily
 * rolling file and to a Graylog endpoint over UDP. Each event is tagged with app, device and
 * session properties taken from the static fields at the bottom. Those fields are plain statics,
 * so the values attached are whatever they hold when the logger is fetched, and assigning them
 * first keeps events tagged. BuildMessage adds the same context as text inside a message.
 * LOCAL_PATH gives the log folder on Windows and creates it when missing.
 */
using Serilog.Events;
using Serilog;
using Serilog.Core;
using Serilog.Context;
using Serilog.Sinks.File;
using Serilog.Sinks.Graylog;
using System.Runtime.InteropServices;
using SQLite;
using AlvoTia.Pages;
using Microsoft.Maui.Devices;
using Serilog.Sinks.Graylog.Core.Helpers;
using Serilog.Sinks.Graylog.Core.Transport;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Devices.Sensors;

namespace AlvoTia.Utils;

public static class MyLogger
{

    private static Serilog.Core.Logger? logger_;
    public static string Separador = Path.DirectorySeparatorChar.ToString();

    /// <summary>
    /// Every read rebuilds the path and checks the disk, creating the folder when it is absent.
    /// </summary>
    public static string LOCAL_PATH
    {
        get
        {
            var LOCAL_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            
            // The trailing separator lets callers append a relative file path directly.
            LOCAL_PATH = LOCAL_PATH + Separador + "MELVAZA" + Separador;
            if (!Directory.Exists(LOCAL_PATH))
            {
                Directory.CreateDirectory(LOCAL_PATH);
            }
            return LOCAL_PATH;
        }
    }

    /// <summary>
    /// Every access builds a new logger with fresh sinks and disposes the previous one, so its
    /// files and sockets are released. Enriched property values are read at that moment.
    /// </summary>
    public static Logger logger
    {
        get
        {

            // Windows writes under the local application data folder. Other platforms use a path
            // relative to the process's current directory.
            string path = LOCAL_PATH + @"logs/log-.txt";
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                path = @"logs/log-.txt";
            }

            logger_?.Dispose();
            // WithProperty with false stores each value as a scalar. Plataforma and Nombre are
            // each attached under two keys. Minimum level Information drops Debug and Verbose. The
            // file sink inserts the date before the extension, starts a new file on each day or
            // size limit, and keeps the 30 newest.
            logger_ = new LoggerConfiguration().MinimumLevel.Information()
           .Enrich.FromLogContext()
                .Enrich.WithMachineName().Enrich.WithEnvironmentUserName().Enrich.WithEnvironmentName()

                        .Enrich.WithProperty("OS", Plataforma, false)
                .Enrich.WithProperty("Aplicacion", Nombre, false)
               .Enrich.WithProperty("Base", BaseDeDatosActiva, false)
                .Enrich.WithProperty("Empresa", EmpresaActiva, false)
                .Enrich.WithProperty("Usuario", UsuarioActivo, false)
                .Enrich.WithProperty("Version de la App", Version, false)
                .Enrich.WithProperty("StreamName", StreamActivo, false)

                .Enrich.WithProperty("Nivel de Bateria", NivelBateria, false)
                .Enrich.WithProperty("Tiene Wifi", TieneWifi, false)
                .Enrich.WithProperty("Plataforma", Plataforma, false)
                .Enrich.WithProperty("Modelo", Modelo, false)
                .Enrich.WithProperty("Dispositivo", Dispositivo, false)
                .Enrich.WithProperty("Nombre", Nombre, false)
                .Enrich.WithProperty("Version de Android", VersionAndroid, false)
                        .WriteTo.Console(outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} | {Level} | {Version} | {Usuario} | {Base} | {Message}{NewLine}{Exception}")
                        .WriteTo.File(formatter: new Serilog.Formatting.Display.MessageTemplateTextFormatter("{Timestamp:yyyy-MM-dd HH:mm:ss}|{Level}|{Version}|{Usuario}|{Base}|{Message}{NewLine}{Exception}",
                 System.Globalization.CultureInfo.InvariantCulture),
                path: path,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 30)
                .WriteTo.Graylog("logs.picking.example", 12201, TransportType.Udp, LogEventLevel.Information,
                    MessageIdGeneratorType.Timestamp, 500, 10, "GELF", 8192, null, false,
                    "{Message}{NewLine}{OS},{Aplicacion},{Base},{Empresa},{Usuario},{Version},{StreamName}")

                .CreateLogger();
            // Callers should use the returned instance at once, because the next read of this
            // property disposes it.
            return logger_;
        }

    }

    // Se utilizara para darle un stream a los mensajes enviados
    public static string StreamActivo = "ValvatecPicking";

    /// <summary>
    /// Appends context fields in a fixed order; unset fields concatenate as empty text. Example:
    /// "Fallo" with UsuarioActivo "u1" and EmpresaActiva "e1" gives "Fallo. Usuario: u1,
    /// Empresa:e1, Base:" and so on.
    /// </summary>
    public static string BuildMessage(string message)
    {
        message = message + ". Usuario: " + UsuarioActivo;
        message = message + ", Empresa:" + EmpresaActiva;
        message = message + ", Base:" + BaseDeDatosActiva;
        message = message + ", Version App:" + Version;
        message = message + ", Modelo:" + Modelo;
        message = message + ", Dispositivo:" + Dispositivo;
        message = message + ", Nombre App:" + Nombre;
        message = message + ", Version Android:" + VersionAndroid;
        return message;
    }

    /// <summary>
    /// Context values start as null or false. They are read both by the logger's enrichers and by
    /// BuildMessage, so a change shows up in the next logger built and the next message made.
    /// </summary>
    public static string? NombreDeProducto;
    public static string? HardwareID;
    public static bool SoyModoLite;
    public static string? Version;
    public static string? NivelBateria;
    public static bool TieneWifi;

    public static string? Plataforma;
    public static string? Modelo;
    public static string? Dispositivo;
    public static string? Nombre;
    public static string? VersionAndroid;
    public static string? BaseDeDatosActiva;
    public static string? EmpresaActiva;
    public static string? UsuarioActivo;


}
