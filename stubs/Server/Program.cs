// Stand-in for the vendor's backend; see StandInServer.
Belvivik.Stubs.Server.StandInServer.Create(args).Run();
