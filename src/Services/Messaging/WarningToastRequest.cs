namespace ShowerManagerv3.Services.Messaging;

/// <summary>
/// One warning waiting in MainWindow's toast queue.
/// </summary>
public sealed record WarningToastRequest(string Message);
