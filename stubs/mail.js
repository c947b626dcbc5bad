// Stand-in for a mail server, which this machine has none of: each mail goes to parse-server's output.
module.exports = {
	sendMail: ({ to, subject, text }) => console.log(`mail to ${to}: ${subject}\n${text}`)
};
