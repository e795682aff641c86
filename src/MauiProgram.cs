/*
 * Builds the MAUI app with the toolkit and camera view, then fills the dependency container.
 * Singletons share one SQLite connection and one instance of each registered service and helper.
 * View models and pages are transient, so each resolve gets a fresh instance with the singletons
 * injected.
 */
using Camera.MAUI;
using CommunityToolkit.Maui;
using SQLite;
using CYBERO.MobileMaui.Data;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Services;
using CYBERO.MobileMaui.Services.API;
using CYBERO.MobileMaui.ViewModels;
using CYBERO.MobileMaui.ViewModels.Startup;
using CYBERO.MobileMaui.Views;
using CYBERO.MobileMaui.Views.Startup;

namespace CYBERO.MobileMaui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCameraView();

        // The factory runs when the connection is first requested. Wait blocks until the Expense
        // and Tarea tables exist, so DataProvider and the other users of the connection find those
        // tables there.
        builder.Services.AddSingleton(_ =>
        {
            var database = new SQLiteAsyncConnection(Constants.DatabasePath);
            database.CreateTablesAsync<Expense, Tarea>().Wait();
            return database;
        });
        // As a singleton, DatabaseContext is one instance shared by every view model that takes
        // it.
        builder.Services.AddSingleton<DatabaseContext>();
        builder.Services.AddSingleton<IExpenseService, ExpenseService>();
        builder.Services.AddSingleton<ISyncHelper, SyncHelper>();
        builder.Services.AddSingleton<ISharedHelper, SharedHelper>();
        builder.Services.AddSingleton<ISyncExternalExpensesTaskHelper, SyncExternalExpensesTaskHelper>();
        builder.Services.AddSingleton<IRequestProvider, RequestProvider>();
        builder.Services.AddSingleton<IDataProvider, DataProvider>();
        builder.Services.AddSingleton<AuthService>();

        // Transient: each resolve builds a new view model, so its fields start over every time.
        builder.Services.AddTransient<LoadingPageViewModel>();
        builder.Services.AddTransient<LoginPageViewModel>();
        builder.Services.AddTransient<DashboardPageViewModel>();
        builder.Services.AddTransient<ExpensesViewModel>();
        builder.Services.AddTransient<ExpensePageViewModel>();
        builder.Services.AddTransient<CameraPageViewModel>();
        builder.Services.AddTransient<ReceiptPageViewModel>();
        builder.Services.AddTransient<BrowserPageViewModel>();

        builder.Services.AddTransient<LoadingPage>();
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<SamlPage>();
        builder.Services.AddTransient<DashboardPage>();
        builder.Services.AddTransient<ExpensesPage>();
        builder.Services.AddTransient<ExpensePage>();
        builder.Services.AddTransient<CameraPage>();
        builder.Services.AddTransient<ReceiptPage>();
        builder.Services.AddTransient<BrowserPage>();

        return builder.Build();
    }
}
