#if NET461
using GalmeNo.Helpers;
using GalmeNo.RalmeVex.Responses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex
{
    class RalmeVexAPI
    {
        public RalmeVexManager.Configuration Configuration { get; set; }

        public RalmeVexAPI(RalmeVexManager.Configuration configuration)
        {
            Configuration = configuration;
        }

        public async Task<XElement> ExecuteAPIRequest(Uri url, XDocument payload, bool hasAuthorization = true)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/xml";

            string sidString = "sid=" + Configuration.SID;
            request.Headers.Add("Cookie", sidString);
            if (hasAuthorization)
            {
                string authorizationFormat = AuthorizationUtil.makeAuthorizeString(Configuration.ProgKey);
                request.Headers.Add("Authorization", authorizationFormat);
            }
            byte[] requestData = System.Text.Encoding.UTF8.GetBytes(payload.ToString());
            request.ContentLength = requestData.Length;
            using (Stream requestStream = await request.GetRequestStreamAsync())
            {
                requestStream.Write(requestData, 0, requestData.Length);
            }
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request.GetResponseAsync())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        string responseString = reader.ReadToEnd();
                        XDocument document = XDocument.Parse(responseString);
                        return document.Root;
                    }
                }
            }
        }

        public delegate void Callback(IResponse response);

        public delegate void SuccessResult(XElement element);

        public delegate void FailedResult(CloudAPIResult result);


        public async void ExecuteAPIRequestTT(string urlString, XDocument payload, SuccessResult successResult, FailedResult failedResult, bool hasAuthorization = true)
        {
            try
            {
                Uri url = urlString.BecomeUri();
                if (url.Scheme != Uri.UriSchemeHttps)
                {
                    failedResult(RalmeVexAPIStatus.BadRequestParameters.ToResult());
                    return;
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/xml";

                string sidString = "sid=" + Configuration.SID;
                request.Headers.Add("Cookie", sidString);
                if (hasAuthorization)
                {
                    string authorizationFormat = AuthorizationUtil.makeAuthorizeString(Configuration.ProgKey);
                    request.Headers.Add("Authorization", authorizationFormat);
                }
                byte[] requestData = System.Text.Encoding.UTF8.GetBytes(payload.ToString());
                request.ContentLength = requestData.Length;

                Task.Delay(10);
                using (Stream requestStream = await request.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(requestData, 0, requestData.Length);
                }
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request.GetResponseAsync())
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;
                            RalmeVexAPIStatus resultCode = root.ElementStatusCode();
                            if (resultCode == RalmeVexAPIStatus.Success)
                            {
                                successResult(root);
                                return;
                            }
                            else
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        // 기존 base64 인코딩 방식만으로는 대용량 파일을 보낼 수 없다.
        // 메모리에 적제해서 보내려고 하니 과부하가 생김.
        static byte[] MakeUploadMultipartFormDataOffset(byte[] fileData, string fileName, long fileSize, long offset, string parentID, string boundary, string fileID)
        {
            MemoryStream stream = new MemoryStream();
            string contentType = "binary/octet-stream";

            Dictionary<string, string> contents = new Dictionary<string, string>();
            contents.Add("pa", parentID);
            contents.Add("fs", fileSize.ToString());
            contents.Add("of", offset.ToString());

            foreach (var c in contents)
            {
                stream.WriteString("--" + boundary + "\r\n");
                stream.WriteString("Content-Disposition: form-data; name=\"" + c.Key + "\"\r\n\r\n");
                stream.WriteString(c.Value + "\r\n");
            }

            // 파일 데이터 추가
            stream.WriteString("--" + boundary + "\r\n");
            stream.WriteString($"Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n");
            stream.WriteString("Content-Type: " + contentType + "\r\n\r\n");
            stream.Write(fileData, 0, fileData.Length);
            stream.WriteString("\r\n");

            // 종료 boundary 추가
            stream.WriteString("--" + boundary + "--");

            return stream.ToArray();
        }

        static byte[] MakeUploadMultipartFormData(byte[] fileData, string fileName, string parentID, string boundary)
        {
            MemoryStream stream = new MemoryStream();
            string contentType = "binary/octet-stream";

            Dictionary<string, string> contents = new Dictionary<string, string>
            {
                { "pa", parentID }
            };
            contents.Add("fs", fileData.Length.ToString());

            foreach (var c in contents)
            {
                stream.WriteString("--" + boundary + "\r\n");
                stream.WriteString("Content-Disposition: form-data; name=\"" + c.Key + "\"\r\n\r\n");
                stream.WriteString(c.Value + "\r\n");
            }

            // 파일 데이터 추가
            stream.WriteString("--" + boundary + "\r\n");
            stream.WriteString($"Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n");
            stream.WriteString("Content-Type: " + contentType + "\r\n\r\n");
            stream.Write(fileData, 0, fileData.Length);
            stream.WriteString("\r\n");

            // 종료 boundary 추가
            stream.WriteString("--" + boundary + "--");

            return stream.ToArray();
        }


        static byte[] MakeUploadMultipartFormDataFront(string fileName, string fileSize, string parentID, string boundary)
        {
            MemoryStream stream = new MemoryStream();

            string contentType = "binary/octet-stream";

            Dictionary<string, string> contents = new Dictionary<string, string>();
            contents.Add("pa", parentID);
            contents.Add("fs", fileSize);



            foreach (var c in contents)
            {
                stream.WriteString("--" + boundary + "\r\n");
                stream.WriteString("Content-Disposition: form-data; name=\"" + c.Key + "\"\r\n\r\n");
                stream.WriteString(c.Value + "\r\n");
            }


            stream.WriteString("--" + boundary + "\r\n");
            stream.WriteString($"Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n");
            stream.WriteString("Content-Type: " + contentType + "\r\n\r\n");

            // 파일 데이터 추가를 위한 비어있는 헤더 반환 

            return stream.ToArray();
        }

        static byte[] MakeUploadMultipartFormDataBack(string boundary)
        {
            MemoryStream stream = new MemoryStream();
            // 파일 데이터 추가를 위한 비어있는 헤더 반환 
            stream.WriteString("\r\n");

            // 종료 boundary 추가
            stream.WriteString("--" + boundary + "--");

            return stream.ToArray();
        }

        public async Task UploadFile(string filePath, string fileName, string urlString, string token, string parentID, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            try
            {
                await Task.Delay(1000);
                // 1.Multi/Part Boundary를 생성
                string boundary = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                FileInfo fi = new FileInfo(filePath);
                long fileSizeLong = fi.Length;

                // body의 데이타 생성
                byte[] bodyDataFront = MakeUploadMultipartFormDataFront(fileName ?? Path.GetFileName(filePath), fileSizeLong.ToString(), parentID, boundary);
                byte[] bodyDataBack = MakeUploadMultipartFormDataBack(boundary);

                long ContentLength = bodyDataFront.Length + fileSizeLong + bodyDataBack.Length;

                // 인증 문자열진행
                string authorizationFormat = AuthorizationUtil.makeAuthorizeString(Configuration.ProgKey);
                Uri uploadUrl = (urlString + "/" + token + "/?dis=" + Configuration.SID + "&atrz=" + authorizationFormat).BecomeUri();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUrl);
                request.Method = "POST";
                request.ContentType = $"multipart/form-data; boundary=" + boundary;
                request.ContentLength = ContentLength;


                string sidString = "sid=" + Configuration.SID;
                request.Headers.Add("Cookie", sidString);
                request.Headers.Add("Authorization", authorizationFormat);

                // FileStream을 사용하여 파일을 스트림처럼 읽기
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (Stream requestStream = await request.GetRequestStreamAsync())
                    {
                        // 요청 스트림에 데이터 쓰기
                        long bytesSent = 0;
                        int bytesToWrite = bodyDataFront.Length;

                        cancellationToken.ThrowIfCancellationRequested();
                        await requestStream.WriteAsync(bodyDataFront, 0, bytesToWrite, cancellationToken);
                        bytesSent += bytesToWrite;

                        long bufferSize = 4096; // 전송할 데이터 조각 크기
                        long offset = 0; // 파일에서의 오프셋

                        while (offset < fileSizeLong)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            bytesToWrite = (int)Math.Min(bufferSize, fileSizeLong - offset);

                            // 읽을 부분을 별도의 버퍼에 저장
                            byte[] chunkData = new byte[bytesToWrite];
                            fileStream.Position = offset; // 오프셋 설정
                            bytesToWrite = await fileStream.ReadAsync(chunkData, 0, bytesToWrite,cancellationToken); // 별도의 버퍼에 읽기
                            await requestStream.WriteAsync(chunkData, 0, bytesToWrite, cancellationToken); // 스트림에 쓰기
                           
                            offset += bytesToWrite;
                            bytesSent += bytesToWrite;
                            if (offset < fileSizeLong)
                            {
                                progressCallback?.Invoke("", bytesSent, ContentLength);
                            }
                            await Task.Delay(0);
                        }

                        bytesToWrite = bodyDataBack.Length;
                        await requestStream.WriteAsync(bodyDataBack, 0, bytesToWrite, cancellationToken);
                        bytesSent += bytesToWrite;
                        progressCallback?.Invoke("", bytesSent, ContentLength);




                    }
                }

                // 응답 처리
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request.GetResponseAsync())
                {
                    using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        string responseString = reader.ReadToEnd();
                        XDocument document = XDocument.Parse(responseString);
                        XElement root = document.Root;
                        var resultCode = root.ElementStatusCode();

                        if (resultCode == RalmeVexAPIStatus.Success)
                        {
                            successResult(root);
                            return;
                        }
                        else
                        {
                            failedResult(resultCode.ToResult());
                            return;
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }



        public async Task UploadFile1(string filePath, string fileName, string urlString, string token, string parentID, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            try
            {
                await Task.Delay(1000);

                string boundary = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();

                FileInfo fi = new FileInfo(filePath);
                long fileSizeLong = fi.Length;
                string dataFileName = fileName ?? Path.GetFileName(filePath);

                string authorizationString = AuthorizationUtil.makeAuthorizeString(Configuration.ProgKey);
                Uri uploadUrl = (urlString + "/" + token + "/?dis=" + Configuration.SID + "&atrz=" + authorizationString).BecomeUri();

                string FileID = "";
                // FileStream을 사용하여 파일을 스트림처럼 읽기
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    long bytesSent = 0;
                    int bytesToWrite = 0;
                    int bufferSize = 4096; // 전송할 데이터 조각 크기
                    long part_num = 0;
                    long offset = 0; // 파일에서의 오프셋

                    while (offset < fileSizeLong)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        bytesToWrite = (int)Math.Min(bufferSize, fileSizeLong - offset);

                        // 읽을 부분을 별도의 버퍼에 저장
                        byte[] chunkData = new byte[bytesToWrite];
                        fileStream.Position = offset; // 오프셋 설정
                        bytesToWrite = await fileStream.ReadAsync(chunkData, 0, bytesToWrite, cancellationToken); // 별도의 버퍼에 읽기

                        // 여기서 MakeUploadMultipartFormDataOffset 를 사용하여 데이타를 재구성하고 
                        // HTTP POST 요청에 추가

                        // body의 데이타 생성, 헤더 파일명은 인코딩 하지 않고 
                        byte[] bodyData = MakeUploadMultipartFormDataOffset(chunkData, dataFileName, fileSizeLong, part_num, parentID, boundary, FileID);

                        // 데이터의 길이

                        int ContentLength = bodyData.Length;

                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUrl);
                        request.Method = "POST";
                        request.ContentType = $"multipart/form-data; boundary=" + boundary;
                        request.ContentLength = ContentLength;



                        // 인증 문자열 추가
                        string sidString = "sid=" + Configuration.SID;
                        request.Headers.Add("Cookie", sidString);
                        request.Headers.Add("Authorization", authorizationString);

                        using (Stream requestStream = await request.GetRequestStreamAsync())
                        {
                            // 요청 스트림에 데이터 쓰기

                            await requestStream.WriteAsync(bodyData, 0, ContentLength, cancellationToken);
                            offset += bytesToWrite;
                            bytesSent += bytesToWrite;
                            if (offset < fileSizeLong)
                            {
                                progressCallback?.Invoke("", bytesSent, fileSizeLong);
                            }




                        }


                        // 응답 처리
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request.GetResponseAsync())
                        {
                            using (Stream responseStream = httpWebResponse.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(responseStream))
                                {
                                    string responseString = reader.ReadToEnd();
                                    XDocument document = XDocument.Parse(responseString);
                                    XElement root = document.Root;
                                    var resultCode = root.ElementStatusCode();



                                    if (resultCode == RalmeVexAPIStatus.Success)
                                    {
                                        DirectUploadResponse response = new DirectUploadResponse(root);
                                        FileID = response.FileID;

                                        if (offset >= fileSizeLong)
                                        {
                                            progressCallback?.Invoke("", bytesSent, fileSizeLong);
                                             successResult(root);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        failedResult(resultCode.ToResult());
                                        return;
                                    }
                                }
                            }
                        }


                        await Task.Delay(0);
                        part_num++;
                    }


                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        public async Task UploadFile2(string filePath, string fileName, string urlString, string token, string parentID, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            try
            {

                await Task.Delay(1000);

                string boundary = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();

                byte[] fileData = File.ReadAllBytes(filePath);
                string dataFileName = fileName ?? Path.GetFileName(filePath);

                // body의 데이타 생성
                byte[] bodyData = MakeUploadMultipartFormData(fileData, dataFileName, parentID, boundary);


                string authorizationFormat = AuthorizationUtil.makeAuthorizeString(Configuration.ProgKey);
                Uri uploadUrl = (urlString + "/" + token + "/?dis=" + Configuration.SID + "&atrz=" + authorizationFormat).BecomeUri();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUrl);
                request.Method = "POST";
                request.ContentType = $"multipart/form-data; boundary=" + boundary;
                request.ContentLength = bodyData.Length;

                string sidString = "sid=" + Configuration.SID;
                request.Headers.Add("Cookie", sidString);
                request.Headers.Add("Authorization", authorizationFormat);

                using (Stream requestStream = await request.GetRequestStreamAsync())
                {
                    long bytesSent = 0;
                    long totalBytes = bodyData.Length;

                    int i = 0;
                    while (i < bodyData.Length)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        int bufferSize = 4096;  // 전송할 데이터 조각 크기
                        int bytesToWrite = Math.Min(bufferSize, bodyData.Length - i); // 전송할 바이트 수

                        await requestStream.WriteAsync(bodyData, i, bytesToWrite, cancellationToken);
                        i += bytesToWrite;
                        bytesSent += bytesToWrite;

                        progressCallback?.Invoke("", bytesSent, totalBytes);
                    }
                }

                // 응답 처리
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request.GetResponseAsync())
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;
                            var resultCode = root.ElementStatusCode();

                            if (resultCode == RalmeVexAPIStatus.Success)
                            {
                                successResult(root);
                                return;
                            }
                            else
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        HttpWebRequest MakeAuthorizationPostRequest(string uriString, string contentType = "application/octet-stream")
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriString);
            request.Method = "POST";
            request.ContentType = contentType;

            string sidString = "sid=" + Configuration.SID;
            string authorizationFormat = AuthorizationUtil.makeAuthorizeString(Configuration.ProgKey);

            request.Headers.Add("Cookie", sidString);
            request.Headers.Add("Authorization", authorizationFormat);

            return request;
        }

        // 웹 릴레이 타입의 인터페이스를 사용하여 업로드를 수행한다.
        // 웹 릴레이의 HTTPS URL 정보를 획득한 이후에 수행이 가능
        // 서버의 최대 1M 
        // 서버 8M바이트 버퍼보다 크지 않으면 된다. 
        public async Task UploadFile4(string filePath, string fileName, string webRelay, string token, string parentID, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            // 기본 URI 설정
            string apiUrlString_initbinaryupload = webRelay + "/webrelay/initbinaryupload";
            string apiUrlString_resumebinaryupload = webRelay + "/webrelay/resumebinaryupload";
            string apiUrlString_finishbinaryupload = webRelay + "/webrelay/finishbinaryupload";
            string offset = null;

            string encodedName = fileName.ToBase64().UrlEncode();

            string uploadTransactionID;

            // 1. InitBinaryUpload를 수행한다.
            try
            {
                await Task.Delay(1000);

                System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                long fileSizeLong = fi.Length;

                // 초기화 정보 제공
                apiUrlString_initbinaryupload = $"{apiUrlString_initbinaryupload.BecomeUri().AbsoluteUri}?dis={Configuration.SID}&tk={token}&na={encodedName}&pa={parentID}&sg=SYSTEM.RESERVED&fs={fileSizeLong}";

                using (HttpWebResponse initHttpWebResponse = (HttpWebResponse)await MakeAuthorizationPostRequest(apiUrlString_initbinaryupload).GetResponseAsync())
                {
                    using (Stream responseStream = initHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;

                            var resultCode = root.ElementStatusCode();

                            if (resultCode != RalmeVexAPIStatus.Success)
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                            InitBinaryUploadResponse initResponse = new InitBinaryUploadResponse(root);
                            uploadTransactionID = initResponse.TransactionID;
                            offset = initResponse.Offset;
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    const long MAX_UPLOAD_SIZE = 1024 * 1000;

                    long current_upload_offset = Convert.ToInt64(offset);

                    while (current_upload_offset < fileSizeLong)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        long readBufferSize = Math.Min(MAX_UPLOAD_SIZE, fileSizeLong - current_upload_offset);

                        // 읽을 부분을 별도의 버퍼에 저장
                        byte[] chunkData = new byte[readBufferSize];
                        fileStream.Position = current_upload_offset; // 오프셋 설정
                        await fileStream.ReadAsync(chunkData, 0, (int)readBufferSize, cancellationToken); // 별도의 버퍼에 읽기

                        var absoluteUpload = apiUrlString_resumebinaryupload.BecomeUri().AbsoluteUri;
                        string resumeUrl = $"{absoluteUpload}?dis={Configuration.SID}&tk={token}&tx={uploadTransactionID}";

                        HttpWebRequest request_resumebinaryupload = MakeAuthorizationPostRequest(resumeUrl);
                        request_resumebinaryupload.ContentLength = readBufferSize;

                        using (Stream requestStream = await request_resumebinaryupload.GetRequestStreamAsync())
                        {
                            await requestStream.WriteAsync(chunkData, 0, (int)readBufferSize, cancellationToken);
                        }


                        // Post 요청 응답 처리
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request_resumebinaryupload.GetResponseAsync())
                        {
                            using (Stream responseStream = httpWebResponse.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(responseStream))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    string responseString = reader.ReadToEnd();
                                    XDocument document = XDocument.Parse(responseString);
                                    XElement root = document.Root;
                                    var resultCode = root.ElementStatusCode();


                                    // 데이터 업로드가 성공하면
                                    if (resultCode != RalmeVexAPIStatus.Success)
                                    {
                                        failedResult(resultCode.ToResult());
                                        return;
                                    }
                                }
                            }
                        }
                        // 상태 통지를 한다.
                        long finish_offset = current_upload_offset + readBufferSize;
                        progressCallback?.Invoke("", finish_offset, fileSizeLong);
                        current_upload_offset = finish_offset;
                    }
                }
                var absoluteFinish = apiUrlString_finishbinaryupload.BecomeUri().AbsoluteUri;
                apiUrlString_finishbinaryupload = $"{absoluteFinish}?dis={Configuration.SID}&tk={token}&tx={uploadTransactionID}";

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await MakeAuthorizationPostRequest(apiUrlString_finishbinaryupload).GetResponseAsync())
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;

                            var resultCode = root.ElementStatusCode();

                            if (resultCode != RalmeVexAPIStatus.Success)
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                            successResult(root);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        // 웹 릴레이 타입의 인터페이스를 사용하여 업로드를 수행한다.
        // 웹 릴레이의 HTTPS URL 정보를 획득한 이후에 수행이 가능
        // 서버의 최대 8M 
        public async Task UploadFile5(string filePath, string fileName, string webRelay, string token, string parentID, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            // 기본 URI 설정
            string apiUrlString_initbinaryupload = webRelay + "/webrelay/initbinaryupload";
            string apiUrlString_resumebinaryupload = webRelay + "/webrelay/resumebinaryupload";
            string apiUrlString_finishbinaryupload = webRelay + "/webrelay/finishbinaryupload";
            string offset = null;

            string encodedName = fileName.ToBase64().UrlEncode();
            string uploadTransactionID;

            // 1. InitBinaryUpload를 수행한다.
            try
            {
                await Task.Delay(1000);

                System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                long fileSizeLong = fi.Length;

                // 초기화 정보 제공
                apiUrlString_initbinaryupload = $"{apiUrlString_initbinaryupload.BecomeUri().AbsoluteUri}?dis={Configuration.SID}&tk={token}&na={encodedName}&pa={parentID}&sg=SYSTEM.RESERVED&fs={fileSizeLong}";

                using (HttpWebResponse initHttpWebResponse = (HttpWebResponse)await MakeAuthorizationPostRequest(apiUrlString_initbinaryupload).GetResponseAsync())
                {
                    using (Stream responseStream = initHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;

                            var resultCode = root.ElementStatusCode();

                            if (resultCode != RalmeVexAPIStatus.Success)
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                            InitBinaryUploadResponse initResponse = new InitBinaryUploadResponse(root);
                            uploadTransactionID = initResponse.TransactionID;
                            offset = initResponse.Offset;
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    const long MAX_UPLOAD_SIZE = 1024 * 1024 * 8;
                    const long MAX_BUFFER_SIZE = 8192;

                    long current_upload_offset = Convert.ToInt64(offset);

                    while (current_upload_offset < fileSizeLong)
                    {
                        long upload_buffer_size = 0;
                        cancellationToken.ThrowIfCancellationRequested();
                        // 파일에서 읽기 위한 오프셋 (파일 끝범위 내에서 이동)

                        var absoluteUpload = apiUrlString_resumebinaryupload.BecomeUri().AbsoluteUri;
                        string resumeUrl = $"{absoluteUpload}?dis={Configuration.SID}&tk={token}&tx={uploadTransactionID}";

                        HttpWebRequest request_resumebinaryupload = MakeAuthorizationPostRequest(resumeUrl);

                        long max_read_buffer_size = Math.Min(MAX_UPLOAD_SIZE, fileSizeLong - current_upload_offset);

                        using (Stream requestStream = await request_resumebinaryupload.GetRequestStreamAsync())
                        {
                            long read_buffer_pos = current_upload_offset;

                            while (read_buffer_pos < max_read_buffer_size + current_upload_offset)
                            {
                                long uploadBufferSize = Math.Min(MAX_BUFFER_SIZE, max_read_buffer_size);

                                // 읽을 부분을 별도의 버퍼에 저장
                                byte[] chunkData = new byte[uploadBufferSize];
                                fileStream.Position = read_buffer_pos; // 오프셋 설정
                                int readbyte = await fileStream.ReadAsync(chunkData, 0, (int)uploadBufferSize, cancellationToken); // 별도의 버퍼에 읽기

                                await requestStream.WriteAsync(chunkData, 0, readbyte, cancellationToken);

                                upload_buffer_size += readbyte;
                                read_buffer_pos += readbyte;
                            }
                        }


                        // Post 요청 응답 처리
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request_resumebinaryupload.GetResponseAsync())
                        {
                            using (Stream responseStream = httpWebResponse.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(responseStream))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    string responseString = reader.ReadToEnd();
                                    XDocument document = XDocument.Parse(responseString);
                                    XElement root = document.Root;
                                    var resultCode = root.ElementStatusCode();


                                    // 데이터 업로드가 성공하면
                                    if (resultCode != RalmeVexAPIStatus.Success)
                                    {
                                        failedResult(resultCode.ToResult());
                                        return;
                                    }
                                }
                            }
                        }
                        // 상태 통지를 한다.
                        long finish_offset = current_upload_offset + upload_buffer_size;
                        progressCallback?.Invoke("", finish_offset, fileSizeLong);
                        current_upload_offset = finish_offset;
                    }
                }
                var absoluteFinish = apiUrlString_finishbinaryupload.BecomeUri().AbsoluteUri;
                apiUrlString_finishbinaryupload = $"{absoluteFinish}?dis={Configuration.SID}&tk={token}&tx={uploadTransactionID}";

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await MakeAuthorizationPostRequest(apiUrlString_finishbinaryupload).GetResponseAsync())
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;

                            var resultCode = root.ElementStatusCode();

                            if (resultCode != RalmeVexAPIStatus.Success)
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                            successResult(root);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        // 웹 릴레이 타입의 인터페이스를 사용하여 업로드를 수행한다.
        // 웹 릴레이의 HTTPS URL 정보를 획득한 이후에 수행이 가능
        // 서버의 최대 4M 
        public async Task StreamUpload(string filePath, string fileName, string fileTransactionID, string parentID, string webRelay, string token, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            // 기본 URI 설정
            string apiUrlString_initbinaryupload = webRelay + "/webrelay/initbinaryupload";
            string apiUrlString_resumebinaryupload = webRelay + "/webrelay/resumebinaryupload";
            string apiUrlString_finishbinaryupload = webRelay + "/webrelay/finishbinaryupload";
            string offset = null;

            string encodedName = fileName.ToBase64().UrlEncode();

            string uploadTransactionID;

            // 1. InitBinaryUpload를 수행한다.
            try
            {
                await Task.Delay(1000);

                System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                long fileSizeLong = fi.Length;

                // 초기화 정보 제공
                apiUrlString_initbinaryupload = $"{apiUrlString_initbinaryupload.BecomeUri().AbsoluteUri}?dis={Configuration.SID}&tk={token}&na={encodedName}&pa={parentID}&sg=SYSTEM.RESERVED&fs={fileSizeLong}";
                if (fileTransactionID.Length > 0)
                {
                    apiUrlString_initbinaryupload = apiUrlString_initbinaryupload + $"&tx={fileTransactionID}";
                }

                using (HttpWebResponse initHttpWebResponse = (HttpWebResponse)await MakeAuthorizationPostRequest(apiUrlString_initbinaryupload).GetResponseAsync())
                {
                    using (Stream responseStream = initHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;

                            var resultCode = root.ElementStatusCode();

                            if (resultCode != RalmeVexAPIStatus.Success)
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                            InitBinaryUploadResponse initResponse = new InitBinaryUploadResponse(root);
                            uploadTransactionID = initResponse.TransactionID;
                            offset = initResponse.Offset;
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                // FileStream을 사용하여 파일을 스트림처럼 읽기

                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    long MAX_UPLOAD_SIZE = 1024 * 1024 * 4;
                    const long MAX_BUFFER_SIZE = 8192;
                    if (MAX_UPLOAD_SIZE > fileSizeLong)
                    {
                        MAX_UPLOAD_SIZE = 1024 * 256;
                    }

                    long current_upload_offset = Convert.ToInt64(offset);

                    while (current_upload_offset < fileSizeLong)
                    {
                        await Task.Delay(100);
                        cancellationToken.ThrowIfCancellationRequested();
                        // 파일에서 읽기 위한 오프셋 (파일 끝범위 내에서 이동)

                        var absoluteUpload = apiUrlString_resumebinaryupload.BecomeUri().AbsoluteUri;
                        string resumeUrl = $"{absoluteUpload}?dis={Configuration.SID}&tk={token}&tx={uploadTransactionID}";

                        HttpWebRequest request_resumebinaryupload = MakeAuthorizationPostRequest(resumeUrl);
                        long uploadBufferSize = 0;
                        long maxReadBufferSize = Math.Min(MAX_UPLOAD_SIZE, fileSizeLong - current_upload_offset);

                        using (Stream requestStream = await request_resumebinaryupload.GetRequestStreamAsync())
                        {
                            // 요청 스트림에 데이터 쓰기
                            long readBufferPosition = current_upload_offset;
                            while (readBufferPosition < maxReadBufferSize + current_upload_offset)
                            {
                                long uploadSize = Math.Min(MAX_BUFFER_SIZE, maxReadBufferSize);

                                // 읽을 부분을 별도의 버퍼에 저장
                                byte[] chunkData = new byte[uploadSize];
                                fileStream.Position = readBufferPosition; // 오프셋 설정
                                int byteToRead = await fileStream.ReadAsync(chunkData, 0, (int)uploadSize, cancellationToken); // 별도의 버퍼에 읽기

                                await requestStream.WriteAsync(chunkData, 0, byteToRead, cancellationToken);
                                uploadBufferSize += byteToRead;
                                readBufferPosition += byteToRead;
                            }
                        }

                        // Post 요청 응답 처리
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request_resumebinaryupload.GetResponseAsync())
                        {
                            using (Stream responseStream = httpWebResponse.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(responseStream))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    string responseString = reader.ReadToEnd();
                                    XDocument document = XDocument.Parse(responseString);
                                    XElement root = document.Root;
                                    var resultCode = root.ElementStatusCode();

                                    // 데이터 업로드가 성공하면
                                    if (resultCode != RalmeVexAPIStatus.Success)
                                    {
                                        failedResult(resultCode.ToResult());
                                        return;
                                    }
                                }
                            }
                        }
                        // 상태 통지를 한다.
                        long finish_offset = current_upload_offset + uploadBufferSize;
                        progressCallback?.Invoke(uploadTransactionID, finish_offset, fileSizeLong);
                        current_upload_offset = finish_offset;
                    }
                }
                var absoluteFinish = apiUrlString_finishbinaryupload.BecomeUri().AbsoluteUri;
                apiUrlString_finishbinaryupload = $"{absoluteFinish}?dis={Configuration.SID}&tk={token}&tx={uploadTransactionID}";

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await MakeAuthorizationPostRequest(apiUrlString_finishbinaryupload).GetResponseAsync())
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string responseString = reader.ReadToEnd();
                            XDocument document = XDocument.Parse(responseString);
                            XElement root = document.Root;

                            var resultCode = root.ElementStatusCode();

                            if (resultCode != RalmeVexAPIStatus.Success)
                            {
                                failedResult(resultCode.ToResult());
                                return;
                            }
                            successResult(root);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        //웹 릴레이 타입의 인터페이스를 사용하여 업로드를 수행한다
        public void DirectUpload(string filePath, string fileName, string parentID, string webRelay, string token, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            string apiUrlString = webRelay + "/webrelay/directupload";
            UploadFile(filePath, fileName, apiUrlString, token, parentID, cancellationToken, progressCallback, successResult, failedResult);
        }

        // 바이너리 업로드 요청: 파라미터는 쿼리로만 보내고, body는 이어 올릴 조각(chunkData)이다.
        async void ExecuteBinaryUploadRequest(string urlString, byte[] chunkData, CancellationToken cancellationToken, SuccessResult successResult, FailedResult failedResult)
        {
            try
            {
                HttpWebRequest request = MakeAuthorizationPostRequest(urlString);
                if (chunkData != null)
                {
                    request.ContentLength = chunkData.Length;
                    using (Stream requestStream = await request.GetRequestStreamAsync())
                    {
                        await requestStream.WriteAsync(chunkData, 0, chunkData.Length, cancellationToken);
                    }
                }
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)await request.GetResponseAsync())
                {
                    using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        XElement root = XDocument.Parse(reader.ReadToEnd()).Root;
                        var resultCode = root.ElementStatusCode();
                        if (resultCode != RalmeVexAPIStatus.Success)
                        {
                            failedResult(resultCode.ToResult());
                            return;
                        }
                        successResult(root);
                    }
                }
            }
            catch (Exception ex)
            {
                failedResult(new CloudAPIResult { Status = (int)RalmeVexAPIStatus.Others, Message = ex.Message });
            }
        }

        public void InitBinaryUpload(string filePath, string fileName, string parentID, string webRelay, string token, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            string apiUrlString = webRelay + "/webrelay/initbinaryupload";
            string encodedName = (fileName ?? Path.GetFileName(filePath)).ToBase64().UrlEncode();
            ExecuteBinaryUploadRequest($"{apiUrlString.BecomeUri().AbsoluteUri}?dis={Configuration.SID}&tk={token}&na={encodedName}&pa={parentID}&sg=SYSTEM.RESERVED&fs={new FileInfo(filePath).Length}", null, cancellationToken, successResult, failedResult);

        }

        // offset(InitBinaryUpload의 offset 또는 직전 진행 통지의 값)부터 최대 1000K의 조각 하나를 올린다.
        public void ResumeBinaryUpload(string filePath, string fileName, string parentID, string webRelay, string token, string transactionID, long offset, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            string apiUrlString = webRelay + "/webrelay/resumebinaryupload";
            byte[] chunkData;
            long fileSizeLong;
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                fileSizeLong = fileStream.Length;
                chunkData = new byte[Math.Min(1024 * 1000, fileSizeLong - offset)];
                fileStream.Position = offset;
                fileStream.Read(chunkData, 0, chunkData.Length);
            }
            ExecuteBinaryUploadRequest($"{apiUrlString.BecomeUri().AbsoluteUri}?dis={Configuration.SID}&tk={token}&tx={transactionID}", chunkData, cancellationToken, (root) => {
                progressCallback?.Invoke(transactionID, offset + chunkData.Length, fileSizeLong);
                successResult(root);
            }, failedResult);


        }

        public void FinishBinaryUpload(string filePath, string fileName, string parentID, string webRelay, string token, string transactionID, CancellationToken cancellationToken, UploadProgressDelegate progressCallback, SuccessResult successResult, FailedResult failedResult)
        {
            string apiUrlString = webRelay + "/webrelay/finishbinaryupload";
            ExecuteBinaryUploadRequest($"{apiUrlString.BecomeUri().AbsoluteUri}?dis={Configuration.SID}&tk={token}&tx={transactionID}", null, cancellationToken, successResult, failedResult);

        }


        public void RequestServiceGatewayTT(string serviceGateway, string userID, SuccessResult successResult, FailedResult failedResult)
        {
            var payload = RalmeVexAPIExtenstions.MakeRequestServiceGatewayPayload(userID);
            ExecuteAPIRequestTT(serviceGateway, payload, successResult, failedResult, false);
        }

        public void AcquireTokenTT(string serviceGateway, string userID, string password, SuccessResult successResult, FailedResult failedResult)
        {
            string urlString = serviceGateway + "/member/acquiretoken";
            var payload = RalmeVexAPIExtenstions.MakeAcquireTokenPayload(Configuration.ProgKey, userID, password);
            ExecuteAPIRequestTT(urlString, payload, successResult, failedResult);
        }
        public void GetMySyncFolderTT(string infoRelay, string token, string userID, SuccessResult successResult, FailedResult failedResult)
        {
            string urlString = infoRelay + "/folder/getmysyncfolder";
            var payload = RalmeVexAPIExtenstions.MakeGetMySyncFolderPayload(userID, token);
            ExecuteAPIRequestTT(urlString, payload, successResult, failedResult);
        }

        public void BrowseFolder(string folderID, string infoRelay, string token, string userID, SuccessResult successResult, FailedResult failedResult)
        {
            string urlString = infoRelay + "/folder/browsefolder";
            var payload = RalmeVexAPIExtenstions.MakeBrowseFolderPayload(userID, token, folderID);
            ExecuteAPIRequestTT(urlString, payload, successResult, failedResult);
        }
        public void FindSubfolder(string name, string parentID, string infoRelay, string token, string userID, SuccessResult successResult, FailedResult failedResult)
        {
            string urlString = infoRelay + "/find/propfind";
            var payload = RalmeVexAPIExtenstions.MakeFindSubfolderPayload(name, parentID, userID, token);
            ExecuteAPIRequestTT(urlString, payload, successResult, failedResult);
        }

        public void CreateFolder(string infoRelay, string parentID, string name, string token, string userID, SuccessResult successResult, FailedResult failedResult)
        {
            string urlString = infoRelay + "/folder/create";
            var payload = RalmeVexAPIExtenstions.MakeCreateFolderPayload(name, parentID, userID, token);
            ExecuteAPIRequestTT(urlString, payload, successResult, failedResult);
        }
        public async void RequestServiceGateway(Uri url, string userID, Callback callback)
        {
            if (url.Scheme != Uri.UriSchemeHttps)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.BadRequestParameters));
                return;
            }
            var payload = RalmeVexAPIExtenstions.MakeRequestServiceGatewayPayload(userID);
            try
            {
                var root = await ExecuteAPIRequest(url, payload, false);
                var resultCode = root.ElementStatusCode();
                if (resultCode == RalmeVexAPIStatus.Success)
                {
                    var res = new RequestServiceGatewayResponse(root);
                    callback.Invoke(res);
                }
                else
                {
                    callback.Invoke(new RalmeVexAPIResponse(resultCode));
                }
            }
            catch (Exception)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.Others));
            }
        }


        //AcquireToken


        public async void AcquireToken(string serviceGateway, string userID, string password, Callback callback)
        {
            var url = (serviceGateway + "/member/acquiretoken").BecomeUri();
            if (url.Scheme != Uri.UriSchemeHttps)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.BadRequestParameters));
                return;
            }

            var payload = RalmeVexAPIExtenstions.MakeAcquireTokenPayload(Configuration.ProgKey, userID, password);
            try
            {
                var root = await ExecuteAPIRequest(url, payload, true);
                var resultCode = root.ElementStatusCode();
                if (resultCode == RalmeVexAPIStatus.Success)
                {
                    var res = new AcquireTokenResponse(root);
                    callback.Invoke(res);
                }
                else
                {
                    callback.Invoke(new RalmeVexAPIResponse(resultCode));
                }
            }
            catch (Exception)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.Others));
            }
        }
        //
        //GetMySyncFolder, 인증 문자열은 추가됨
        //
        public async void GetMySyncFolder(string infoRelay, string token, string userID, Callback callback)
        {
            var url = (infoRelay + "/folder/getmysyncfolder").BecomeUri();
            if (url.Scheme != Uri.UriSchemeHttps)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.BadRequestParameters));
                return;
            }

            var payload = RalmeVexAPIExtenstions.MakeGetMySyncFolderPayload(userID, token);

            try
            {
                var root = await ExecuteAPIRequest(url, payload, true);
                var resultCode = root.ElementStatusCode();
                if (resultCode == RalmeVexAPIStatus.Success)
                {
                    var res = new FolderIDResponse(root);
                    callback.Invoke(res);
                }
                else
                {
                    callback.Invoke(new RalmeVexAPIResponse(resultCode));
                }
            }
            catch (Exception)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.Others));
            }
        }

        //
        // 폴더를 브라우징한다
        //
        public async void BrowseFolder(string folderID, string infoRelay, string token, string userID, Callback callback)
        {
            var url = (infoRelay + "/folder/browsefolder").BecomeUri();
            if (url.Scheme != Uri.UriSchemeHttps)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.BadRequestParameters));
                return;
            }

            var payload = RalmeVexAPIExtenstions.MakeBrowseFolderPayload(userID, token, folderID);

            try
            {
                var root = await ExecuteAPIRequest(url, payload, true);
                var resultCode = root.ElementStatusCode();
                if (resultCode == RalmeVexAPIStatus.Success)
                {
                    var res = new BrowseFolderResponse(root);
                    callback.Invoke(res);
                }
                else
                {
                    callback.Invoke(new RalmeVexAPIResponse(resultCode));
                }
            }
            catch (Exception)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.Others));
            }
        }

        //
        // 서브 폴더를 폴더ID, 폴더명으로 찾는다.
        //
        public async void FindSubfolder(string name, string parentID, string infoRelay, string token, string userID, Callback callback)
        {
            var url = (infoRelay + "/find/propfind").BecomeUri();
            if (url.Scheme != Uri.UriSchemeHttps)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.BadRequestParameters));
                return;
            }

            var payload = RalmeVexAPIExtenstions.MakeFindSubfolderPayload(name, parentID, userID, token);
            try
            {
                var root = await ExecuteAPIRequest(url, payload, true);
                var resultCode = root.ElementStatusCode();
                if (resultCode == RalmeVexAPIStatus.Success)
                {
                    var res = new FindSubfolderResponse(root);
                    callback.Invoke(res);
                }
                else
                {
                    callback.Invoke(new RalmeVexAPIResponse(resultCode));
                }
            }
            catch (Exception)
            {
                callback?.Invoke(new RalmeVexAPIResponse(RalmeVexAPIStatus.Others));
            }
        }
    }
}
#endif
