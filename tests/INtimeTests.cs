/*
 * Checks the INtime static wrapper against the native library loaded beside it. Each test works on
 * the first location and checks either return values or, through Status, the status code of the
 * INtimeException thrown on failure. A failing call also records a last error that
 * ntxGetLastRtErrorDescription reports later. The node and its objects persist for the whole
 * process, so the test that stops the local node restarts it before going on.
 */
using System;
using System.Threading;
using Xunit;

/// <summary>
/// The INtime wrapper on the main_v4 stand-in (libmain_v4.so beside INtime.dll).
/// </summary>
public class INtimeTests
{
	/// <summary>
	/// Assert.Throws requires exactly INtimeException, failing on no exception or another type; the
	/// status code is returned for comparison.
	/// </summary>
	private static short Status(Action fnCall)
	{
		return Assert.Throws<INtimeException>(fnCall).status;
	}

	[Fact]
	public void LocationsAndTheLocalNode()
	{
		int hLoc = INtime.ntxGetFirstLocation();
		// There is only one location, NodeA. An unknown name and a next location both fail with
		// E_EXIST, while a handle that is no location gives E_LOCATION.
		Assert.Equal("NodeA", INtime.ntxGetNameOfLocation(hLoc));
		Assert.Equal(hLoc, INtime.ntxGetLocationByName("NodeA"));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxGetLocationByName("NodeB")));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxGetNextLocation(hLoc)));
		Assert.Equal(INtime.E_LOCATION, Status(() => INtime.ntxGetNameOfLocation(77)));

		// While running, status succeeds. Once stopped, status fails with E_NTX_COMM_FAILURE, a 50
		// ms wait times out with E_TIME, and a second stop gives E_STATE.
		INtime.ntxGetRtStatus(hLoc);
		Assert.Equal(0, INtime.ntxStopLocalRtNode(hLoc));
		Assert.Equal(INtime.E_NTX_COMM_FAILURE, Status(() => INtime.ntxGetRtStatus(hLoc)));
		Assert.Equal(INtime.E_TIME, Status(() => INtime.ntxWaitForIoService(hLoc, INtime.NTX_WAIT_FOR_IOSERVICE, 50)));
		Assert.Equal(INtime.E_STATE, Status(() => INtime.ntxStopLocalRtNode(hLoc)));
		// A background thread restarts the node after 100 ms, so the wait with a 5000 ms limit
		// returns 0 once it is up.
		new Thread(() => { Thread.Sleep(100); INtime.ntxStartLocalRtNode(hLoc); }).Start();
		Assert.Equal(0, INtime.ntxWaitForIoService(hLoc, INtime.NTX_WAIT_FOR_IOSERVICE, 5000));
		INtime.ntxGetRtStatus(hLoc);

		int hMbx = INtime.ntxCreateRtMailbox(hLoc, INtime.NTX_OBJECT_MAILBOX);
		Assert.Equal(hLoc, INtime.ntxGetLocationOfRtObject(hMbx));
		INtime.ntxDeleteRtMailbox(hMbx);
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxGetLocationOfRtObject(hMbx)));
	}

	[Fact]
	public void RtProcessesSponsorsAndDependencies()
	{
		int hLoc = INtime.ntxGetFirstLocation();
		int hRoot = INtime.ntxGetRootRtProcess(hLoc);
		Assert.Equal(INtime.NTX_TYPE_RT_PROCESS, INtime.ntxGetType(hRoot));
		// The root process refuses termination with E_CONTEXT. A created process can be terminated
		// once; a second terminate gives E_STATE, and after deletion its handle is unknown.
		Assert.Equal(INtime.E_CONTEXT, Status(() => INtime.ntxTerminateRtProcess(hRoot)));
		int hProc = INtime.ntxCreateRtProcess(hLoc, "worker.rta", "-v", 0);
		Assert.Equal(INtime.NTX_TYPE_RT_PROCESS, INtime.ntxGetType(hProc));
		INtime.ntxTerminateRtProcess(hProc);
		Assert.Equal(INtime.E_STATE, Status(() => INtime.ntxTerminateRtProcess(hProc)));
		INtime.ntxDeleteRtProcess(hProc);
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxGetType(hProc)));

		INtime.ntxRegisterSponsor("Sponsor1");
		// Registering a sponsor twice gives E_CONTEXT. Starting a search finds it on this
		// location, and continuing finds no more.
		Assert.Equal(INtime.E_CONTEXT, Status(() => INtime.ntxRegisterSponsor("Sponsor1")));
		Assert.Equal(hLoc, INtime.ntxFindSponsor(hLoc, "Sponsor1", INtime.NTX_START_SEARCH));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxFindSponsor(hLoc, "Sponsor1", INtime.NTX_CONTINUE_SEARCH)));
		INtime.ntxRegisterDependency("Sponsor1", 0);
		INtime.ntxUnregisterDependency("Sponsor1");
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxUnregisterDependency("Sponsor1")));
		Assert.Equal(0, INtime.ntxRegisterDependencyEx("Sponsor1", 0, hLoc));
		Assert.Equal(0, INtime.ntxUnregisterDependencyEx("Sponsor1", hLoc));
		INtime.ntxUnregisterSponsor("Sponsor1");
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxFindSponsor(hLoc, "Sponsor1", INtime.NTX_START_SEARCH)));
		// With the sponsor gone, registering a dependency waits 50 ms for it and fails with
		// E_TIME.
		Assert.Equal(INtime.E_TIME, Status(() => INtime.ntxRegisterDependency("Sponsor1", 50)));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxUnregisterSponsor("Sponsor1")));
	}

	[Fact]
	public void HandlesGoThroughMailboxesAndTheCatalog()
	{
		int hLoc = INtime.ntxGetFirstLocation();
		int hRoot = INtime.ntxGetRootRtProcess(hLoc);
		// With FIFO queuing, handles come out in the order sent. An empty mailbox times out with
		// E_TIME, and sending through a semaphore gives E_TYPE.
		int hMbx = INtime.ntxCreateRtMailbox(hLoc, INtime.NTX_OBJECT_MAILBOX | INtime.NTX_FIFO_QUEUING);
		int hSem = INtime.ntxCreateRtSemaphore(hLoc, 0, 1, 0);
		Assert.Equal(INtime.NTX_TYPE_MAILBOX, INtime.ntxGetType(hMbx));
		Assert.Equal(256, INtime.ntxGetRtSize(hMbx));

		INtime.ntxSendRtHandle(hMbx, hSem, INtime.NTX_NULL_NTXHANDLE);
		INtime.ntxSendRtHandle(hMbx, hMbx, INtime.NTX_NULL_NTXHANDLE);
		Assert.Equal(hSem, INtime.ntxReceiveRtHandle(hMbx, 1000));
		Assert.Equal(hMbx, INtime.ntxReceiveRtHandle(hMbx, 1000));
		Assert.Equal(INtime.E_TIME, Status(() => INtime.ntxReceiveRtHandle(hMbx, 50)));
		Assert.Equal(INtime.E_TYPE, Status(() => INtime.ntxSendRtHandle(hSem, hMbx, 0)));

		// After uncataloging, lookup waits its 50 ms and gives E_TIME, and a second uncatalog
		// gives E_EXIST.
		INtime.ntxCatalogNtxHandle(hRoot, hSem, "Sem1");
		Assert.Equal(hSem, INtime.ntxLookupNtxhandle(hRoot, "Sem1", 0));
		INtime.ntxUncatalogNtxHandle(hRoot, hSem, "Sem1");
		Assert.Equal(INtime.E_TIME, Status(() => INtime.ntxLookupNtxhandle(hRoot, "Sem1", 50)));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxUncatalogNtxHandle(hRoot, hSem, "Sem1")));

		// Import returns the handle when the type matches and gives E_TYPE when it does not.
		Assert.Equal(hSem, INtime.ntxImportRtHandle(INtime.NTX_TYPE_RT_SEMAPHORE, hSem));
		Assert.Equal(INtime.E_TYPE, Status(() => INtime.ntxImportRtHandle(INtime.NTX_TYPE_MAILBOX, hSem)));
		INtime.ntxDeleteRtMailbox(hMbx);
		INtime.ntxDeleteRtSemaphore(hSem);
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxGetRtSize(hMbx)));
	}

	[Fact]
	public void SemaphoresCountUnitsUpToTheirMaximum()
	{
		// The wait returns the units left. Starting at 1 of 3, taking 1 leaves 0 and a second wait
		// times out. Releasing 3 fills it, so one more gives E_LIMIT. Taking 2 leaves 1, and the
		// next take of 2 blocks until the thread releases 1.
		int hSem = INtime.ntxCreateRtSemaphore(INtime.ntxGetFirstLocation(), 1, 3, 0);
		Assert.Equal(0, INtime.ntxWaitForRtSemaphore(hSem, 1, 0));
		Assert.Equal(INtime.E_TIME, Status(() => INtime.ntxWaitForRtSemaphore(hSem, 1, 50)));
		INtime.ntxReleaseRtSemaphore(hSem, 3);
		Assert.Equal(INtime.E_LIMIT, Status(() => INtime.ntxReleaseRtSemaphore(hSem, 1)));
		Assert.Equal(1, INtime.ntxWaitForRtSemaphore(hSem, 2, 0));
		new Thread(() => { Thread.Sleep(100); INtime.ntxReleaseRtSemaphore(hSem, 1); }).Start();
		Assert.Equal(0, INtime.ntxWaitForRtSemaphore(hSem, 2, 5000));
		INtime.ntxDeleteRtSemaphore(hSem);
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxDeleteRtSemaphore(hSem)));
	}

	[Fact]
	public void RtMemoryIsWrittenAndReadBack()
	{
		int hSem = INtime.ntxCreateRtSemaphore(INtime.ntxGetFirstLocation(), 0, 1, 0);
		byte[] byData = { 1, 2, 3, 250 };
		byte[] byBack = new byte[6];
		// Four bytes written at offset 100 and six read from 99 leave zeros at 99 and 104, so
		// untouched memory reads as zero.
		INtime.ntxWriteRtBytes(byData, hSem, 100, byData.Length);
		INtime.ntxReadRtBytes(hSem, 99, byBack, byBack.Length);
		Assert.Equal(new byte[] { 0, 1, 2, 3, 250, 0 }, byBack);
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxReadRtBytes(hSem, 254, byBack, 4)));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxWriteRtBytes(byData, 12345, 0, 4)));
		INtime.ntxDeleteRtSemaphore(hSem);
	}

	[Fact]
	public void QueuesFillFlushAndAreCataloged()
	{
		int hLoc = INtime.ntxGetFirstLocation();
		// After two 8-byte messages, a 1-byte send fails with E_LIMIT. After a flush, one 16-byte
		// message fits.
		int hQueue = INtime.ntxCreateRtQueue(hLoc, 16, 8, 0);
		Assert.Equal(INtime.NTX_TYPE_QUEUE, INtime.ntxGetType(hQueue));
		Assert.True(INtime.ntxSendRtShortDataMessage(hQueue, new byte[8], 8));
		Assert.True(INtime.ntxSendRtLongDataMessage(hQueue, new byte[8], 8, 100));
		INtimeException clFull = Assert.Throws<INtimeException>(() => INtime.ntxSendRtShortDataMessage(hQueue, new byte[1], 1));
		Assert.Equal(INtime.E_LIMIT, clFull.status);
		// Message holds the error name, while ntxLastErrorMessage starts with the failing
		// function's name and a colon.
		Assert.Equal("E_LIMIT", clFull.Message);
		Assert.StartsWith("ntxSendRtShortDataMessage:", clFull.ntxLastErrorMessage);
		Assert.True(INtime.ntxFlushRtQueue(hQueue));
		Assert.True(INtime.ntxSendRtLongDataMessage(hQueue, new byte[16], 16, 100));

		Assert.True(INtime.ntxCatalogRtQueueHandle(hQueue, "Queue1"));
		Assert.Equal(hQueue, INtime.ntxLookupRtQueueHandle(hLoc, "Queue1", 0));
		Assert.True(INtime.ntxUncatalogRtQueueHandle(hQueue, "Queue1"));
		INtimeException clLookup = Assert.Throws<INtimeException>(() => INtime.ntxLookupRtQueueHandle(hLoc, "Queue1", 50));
		Assert.Equal("E_TIME", clLookup.Message);
		Assert.True(INtime.ntxDeleteRtQueue(hQueue));
		Assert.Equal(INtime.E_EXIST, Status(() => INtime.ntxFlushRtQueue(hQueue)));
	}

	[Fact]
	public void MessageDescriptorIsReadFieldByFieldFromBytes()
	{
		// Bytes 1 to 40 make each field's value visible. Fields are read little-endian in order,
		// so location is bytes 1 to 4, 0x04030201, request is bytes 9 and 10, 0x0A09, and
		// reserved2 ends at byte 32.
		byte[] byMsg = new byte[40];
		for (int i = 0; i < byMsg.Length; i++)
		{
			byMsg[i] = (byte)(i + 1);
		}
		INtime.MSG_DESCRIPTOR stDesc = new INtime.MSG_DESCRIPTOR();
		Assert.True(INtime.ntxGetMessageDescriptor(ref stDesc, byMsg, (uint)byMsg.Length));
		Assert.Equal(0x04030201u, stDesc.location);
		Assert.Equal(0x08070605u, stDesc.msgid);
		Assert.Equal((ushort)0x0A09, stDesc.request);
		Assert.Equal((ushort)0x0C0B, stDesc.request_reply);
		Assert.Equal(0x100F0E0Du, stDesc.dwUserParam);
		Assert.Equal(0x14131211u, stDesc.length);
		Assert.Equal(0x18171615u, stDesc.data);
		Assert.Equal(0x1C1B1A19u, stDesc.reserved);
		Assert.Equal(0x201F1E1Du, stDesc.reserved2);
	}

	[Fact]
	public void VersionAndErrorNamesAndTheLastErrorsDescription()
	{
		Assert.Equal(0x0400, INtime.ntxGetINtimeVersionNumber());
		string srProduct = null, srUpdate = null;
		Assert.Equal(0, INtime.ntxGetINtimeVersion(ref srProduct, ref srUpdate));
		Assert.StartsWith("4.0", srProduct);
		Assert.Equal("0", srUpdate);
		Assert.Equal("E_BAD_ADDR", INtime.ntxGetRtErrorName(INtime.E_BAD_ADDR));
		Assert.Equal("E_LOCATION", INtime.ntxGetRtErrorName(INtime.E_LOCATION));
		// A code with no name gives E_PARAM.
		Assert.Equal(INtime.E_PARAM, Status(() => INtime.ntxGetRtErrorName(0x7777)));

		// An initial count of 2 above a maximum of 1 gives E_PARAM, and the last error description
		// then names ntxCreateRtSemaphore.
		Assert.Equal(INtime.E_PARAM, Status(() => INtime.ntxCreateRtSemaphore(INtime.ntxGetFirstLocation(), 2, 1, 0)));
		Assert.StartsWith("ntxCreateRtSemaphore:", INtime.ntxGetLastRtErrorDescription());
		Assert.Equal(INtime.E_LOCATION, Status(() => INtime.ntxCreateRtQueue(55, 16, 8, 0)));
	}

	[Fact]
	public void NullNamesStopWithBadAddressBeforeTheNativeCall()
	{
		int hLoc = INtime.ntxGetFirstLocation();
		int hRoot = INtime.ntxGetRootRtProcess(hLoc);
		// This failing call sets the last error that the final assertion expects to survive the
		// null-name calls below.
		Status(() => INtime.ntxGetNextLocation(hLoc));
		// Each null name is rejected with E_BAD_ADDR, for both NTX handles and queue handles.
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxCatalogNtxHandle(hRoot, hRoot, null)));
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxLookupNtxhandle(hRoot, null, 0)));
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxUncatalogNtxHandle(hRoot, hRoot, null)));
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxLookupRtQueueHandle(hLoc, null, 0)));
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxCatalogRtQueueHandle(hRoot, null)));
		Assert.Equal(INtime.E_BAD_ADDR, Status(() => INtime.ntxUncatalogRtQueueHandle(hRoot, null)));
		// The last error is still the one before
		Assert.StartsWith("ntxGetNextLocation:", INtime.ntxGetLastRtErrorDescription());
	}
}
