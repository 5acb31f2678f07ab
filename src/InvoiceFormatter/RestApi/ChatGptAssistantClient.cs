/*
 * Sends one prompt to a preconfigured OpenAI assistant and returns the assistant's first text
 * reply with a code fence stripped, plus a rough token estimate. The constructor reads
 * SettingsManager.ApplicationSettings, so settings must be loaded before an instance is created.
 * The request method creates a thread and a run, polls once a second until the run reaches a
 * terminal state, and then reads the thread's messages in ascending order. Errors are written to
 * the console and rethrown to the caller.
 */
using InvoiceFormatter.Settings;
using OpenAI;
using OpenAI.Assistants;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace InvoiceFormatter.RestApi
{
    class ChatGptAssistantClient
    {
        private string AssistantId = "asst_PLACEHOLDER";
        private string OrganizationId = "org-PLACEHOLDER";
        private string ProjectId = "proj_PLACEHOLDER";
        
        private AssistantClient assistantClient { get; set; }

        public ChatGptAssistantClient(string apiKey)
        {

            var credential = new System.ClientModel.ApiKeyCredential(apiKey);
            var options = new OpenAIClientOptions
            {
                OrganizationId = OrganizationId,
                ProjectId = ProjectId
            };
            // A null or empty setting keeps the library's default endpoint; a non-empty value must
            // be an absolute URI, otherwise the Uri constructor throws.
            if (!string.IsNullOrEmpty(SettingsManager.ApplicationSettings.ChatGptEndpoint))
            {
                options.Endpoint = new Uri(SettingsManager.ApplicationSettings.ChatGptEndpoint);
            }
            assistantClient = new AssistantClient(credential,options);
        }

        public async Task<(string json, int tokenCount)> GetResponseFromGptFromAssistantAsync(string promptMessage)
        {
            try
            {

                ThreadCreationOptions options = new ThreadCreationOptions();
                options.InitialMessages.Add(promptMessage);
                ThreadRun runResult = (await assistantClient.CreateThreadAndRunAsync(AssistantId, options)).Value;
                // The only exit is a terminal status, and that includes failed and cancelled runs
                // as well as completed ones, so the code after the loop runs whichever way the run
                // ended.
                while (true)
                {
                    // Wait one second
                    await Task.Delay(TimeSpan.FromSeconds(1));

                    var run = (await assistantClient.GetRunAsync(runResult.ThreadId, runResult.Id)).Value;

                    Console.WriteLine($"{DateTime.Now}: Thread {run.Id} is running");

                    if (run.Status.IsTerminal)
                    {
                        
                        break;
                    }
                }
                
                // Ascending order puts the earliest message first, so the assistant message found
                // next is the first reply after the prompt.
                var resultMessages = assistantClient.GetMessages(runResult.ThreadId, new MessageCollectionOptions {Order= MessageCollectionOrder.Ascending});

                var promptTokenCount = CountTokens(promptMessage);
                // The role is matched by its string name, ignoring case.
                var assistantMessage = resultMessages.FirstOrDefault(tm => tm.Role.ToString().Equals("Assistant", StringComparison.OrdinalIgnoreCase));

                if (assistantMessage == null)
                {
                    throw new Exception("Keine Nachricht von der Rolle 'Assistant' gefunden.");
                }


                // Content items without text are skipped, and the first non-empty text is taken.
                var replyContent = assistantMessage.Content
                                        .Select(contentItem => contentItem.Text)
                                        .FirstOrDefault(text => !string.IsNullOrEmpty(text));

                if (string.IsNullOrEmpty(replyContent))
                {
                    throw new Exception("Keine Textdaten in der Nachricht der Rolle 'Assistant' gefunden.");
                }

                var replyTokenCount = CountTokens(replyContent);

                // This selects the same text as replyContent; this copy is cleaned and returned.
                var textContent = assistantMessage.Content
                        .Select(contentItem => contentItem.Text)
                        .FirstOrDefault(text => !string.IsNullOrEmpty(text));
                if (string.IsNullOrEmpty(textContent))
                {
                    throw new Exception("Keine JSON-Daten in der Nachricht gefunden.");
                }


                // Backticks are trimmed from both ends and then a leading "json" tag is removed.
                // For example, "```json\n{\"a\":1}\n```" becomes "\n{\"a\":1}\n", which keeps its
                // surrounding newlines.
                textContent = textContent.Trim( '`');
                if (textContent.StartsWith("json"))
                {
                    textContent = textContent.Remove(0, 4);
                }


                // This is a word-count estimate of the prompt plus the reply, not usage reported
                // by the API.
                var totalTokens = promptTokenCount + replyTokenCount;

                return (textContent,totalTokens);
    
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
        /// <summary>
        /// Splits on spaces, line breaks and common punctuation and drops empty pieces. For
        /// example, "Hello, world. Ok" gives 3. Tabs are not delimiters, so "a\tb" counts as 1.
        /// </summary>
        public int CountTokens(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0;
            char[] delimiters = new char[] { ' ', '\n', '\r', '.', ',', ';', ':', '!', '?' };
            string[] tokens = text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            return tokens.Length;
        }
    }
}
