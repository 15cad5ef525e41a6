/*
 * Tests BaseServiceClient's job calls. SubmitJob starts a CCF job by posting to ERRDService with a
 * raw ServiceCall, and PollJob follows it. CancelJob and DeleteJob then end it, and Status checks
 * each step with a direct GET of the job's status.
 */
using System;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;
using Telbeno.Zalsatia.ExceptionHandler;
using Telbeno.Zalsatia.Helper.ViewModels;
using Xunit;

namespace Telbeno.Zalsatia.ClientProxy.Tests
{
    public class JobTests : SignedInTest
    {
        private readonly BaseServiceClient _client = new BaseServiceClient();

        private string SubmitJob(string text)
        {
            string request = CommonFunctions.XmlSerialize(typeof(BackgroundRequest), new BackgroundRequest { DocumentText = text });
            ServiceResponse response = _client.ServiceCall(ServiceUrl + "/ERRDService/Process/CCF", "POST", "text/xml", request, Headers());
            // The job id comes from the JobResponse XML in the call's Output.
            return ((JobResponse)CommonFunctions.DeserializeObject(response.Output, typeof(JobResponse))).JobId;
        }

        private ServiceResponse Status(string jobId)
        {
            return _client.ServiceCall(ServiceUrl + "/ERRDService/Job/" + jobId + "/Status", "GET", "text/xml", string.Empty, Headers());
        }

        // Job 7: a job is followed until it is done, then cancelled and deleted on the server.
        [Fact]
        public void PollJobFollowsAJobThatCancelJobAndDeleteJobEnd()
        {
            string jobId = SubmitJob("See 410 U.S. 113.");
            ProgressFormViewModel progress = new ProgressFormViewModel { IsCancelEnabled = true };
            progress.UpdateProgress(50);

            // Progress is set to 50 first, so reading 0 afterwards shows that PollJob resets the
            // progress view model and turns cancel off when the job completes.
            JobStatusResponse status = _client.PollJob(jobId, true, progress);

            Assert.Equal((int)JobStatusEnum.Completed, status.ResponseCode);
            Assert.False(progress.IsCancelEnabled);
            Assert.Equal(0, progress.Progress);

            _client.CancelJob(jobId, null);
            Assert.Equal("Cancelled", ((JobStatusResponse)CommonFunctions.DeserializeObject(Status(jobId).Output, typeof(JobStatusResponse))).Status);

            _client.DeleteJob(jobId, null);
            // Once the job is deleted the status request gets 404.
            Assert.Equal(404, Status(jobId).ResponseCode);
        }

        [Fact]
        public void PollJobThrowsForAFailedJobAndStopsWhenCancelled()
        {
            // A job for empty text fails on the server, which PollJob reports as
            // JobSubmissionServerException.
            Assert.Throws<JobSubmissionServerException>(() => _client.PollJob(SubmitJob(string.Empty), false, null));

            ProgressFormViewModel progress = new ProgressFormViewModel();
            progress.Cancel();
            // A progress view model cancelled before polling makes PollJob return a response with
            // a null Status; a null job id throws ArgumentNullException.
            Assert.Null(_client.PollJob(SubmitJob("See 410 U.S. 113."), false, progress).Status);

            Assert.Throws<ArgumentNullException>(() => _client.PollJob(null, false, null));
        }
    }
}
